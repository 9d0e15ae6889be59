/*
 * Finds fixture XML files by name, loads each once and keeps its root element in a process-wide
 * cache; GetArrangeNode then picks that root's first direct child named `arrange`. A name is
 * looked up under the ADC's Tests\Fixtures folder first, then under Fixtures in the current
 * directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;

namespace ADCUnit.Units
{
    public class FixtureHelper
    {
        /// <summary>
        /// Keyed by fixture name alone, so a name once loaded returns the same root even when asked
        /// for with another ADC directory; failed loads are not stored and are retried.
        /// </summary>
        private static readonly Hashtable FixtureCache = new Hashtable();

        public static XmlNode GetFixture(string adcDirPath, XmlNode node)
        {
            // A node without a `fixture` attribute has no fixture, and null is returned.
            if (node.Attributes != null && node.Attributes["fixture"] != null)
            {
                string fixtureName = node.Attributes["fixture"].Value;
                return GetFixture(adcDirPath, fixtureName);
            }
            return null;
        }

        public static XmlNode GetFixture(string adcDirPath, string fixtureName)
        {
            if (fixtureName == "")
            {
                return null;
            }
            if (FixtureCache.ContainsKey(fixtureName))
            {
                return (XmlNode) FixtureCache[fixtureName];
            }
            string path = adcDirPath + "\\Tests\\Fixtures\\" + fixtureName;
            if (!File.Exists(path))
            {
                path = Environment.CurrentDirectory + "\\Fixtures\\" + fixtureName;
                if (!File.Exists(path))
                {
                    return null;
                }
            }
            var fixtureDocument = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced by the fixture are not
            // fetched.
            fixtureDocument.XmlResolver = null;

            try
            {
                fixtureDocument.Load(path);
            }
            catch (Exception)
            {
                return null;
            }

            if (fixtureDocument.DocumentElement == null)
            {
                return null;
            }

            FixtureCache.Add(fixtureName, fixtureDocument.DocumentElement);

            return fixtureDocument.DocumentElement;
        }

        public static XmlNode GetArrangeNode(string adcDirPath, string fixtureName)
        {
            XmlNode fixture = GetFixture(adcDirPath, fixtureName);
            if (fixture != null)
            {
                // Only direct children count, and the name match is case-sensitive.
                return fixture.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.Name == "arrange");
            }
            return null;
        }
    }
}
