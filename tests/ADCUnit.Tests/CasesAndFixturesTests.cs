/*
 * Checks how CasesManager expands case groups loaded from a folder, how FixtureHelper finds and
 * caches fixture files, and how error-code names map to numbers and back. The tests write their
 * XML into fresh temporary folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ADCUnit.Units;
using Xunit;

namespace ADCUnit.Tests
{
    public class CasesAndFixturesTests
    {
        [Fact]
        public void NestedCasesAreFlattenedWithEachGroupOnce()
        {
            string folder = Example.NewTempFolder();
            File.WriteAllText(Path.Combine(folder, "groups.xml"),
                "<casesList><cases id='base'><case description='b1' /></cases>" +
                "<cases id='middle' cases='base'><case description='m1' /><other /></cases>" +
                "<cases id='top' cases='middle, base'><case description='t1' /><case description='t2' /></cases>" +
                "<cases id='loop' cases='loop, back'><case description='l1' /></cases><cases id='back' cases='loop'><case description='k1' /></cases>" +
                "<group id='ignored' /></casesList>");
            // A file that does not parse is skipped without stopping the load of the others.
            File.WriteAllText(Path.Combine(folder, "broken.xml"), "<casesList>");
            CasesManager.LoadDefaultInstance(folder);
            ICasesManager manager = CasesManager.GetInstance();

            // Referenced groups expand first, depth first: top → middle → base gives b1, then m1
            // (base is already in), then top's own t1 and t2. Only case children count, so
            // middle's other element adds nothing.
            Assert.Equal(new[] {"b1", "m1", "t1", "t2"}, manager.GetCases("top").Select(c => c.Description));
            // The id list is split on commas and trimmed, unknown ids are ignored, and base, named
            // first, still appears once.
            Assert.Equal(new[] {"b1", "m1", "t1", "t2"}, manager.GetCases("base, top,unknown").Select(c => c.Description));
            // Only cases elements are registered.
            Assert.False(manager.IsExist("ignored"));
            // An empty list gives no cases. Below, loop is marked before its references expand:
            // loop → loop is skipped, back → loop is skipped, so back's k1 comes before loop's l1.
            Assert.Empty(manager.GetCases(""));
            // A group that references itself, directly or through another, is added once.
            Assert.Equal(new[] {"k1", "l1"}, manager.GetCases("loop").Select(c => c.Description));

            // A group registered again replaces the first, on this instance only.
            var doc = new XmlDocument();
            doc.LoadXml("<cases id='base'><case description='b2' /></cases>");
            manager.RegisterCases(doc.DocumentElement);
            // middle now draws in the new base, b2, ahead of m1.
            Assert.Equal(new[] {"b2", "m1"}, manager.GetCases("middle").Select(c => c.Description));
            Assert.Equal(new[] {"b1", "m1"}, CasesManager.GetInstance().GetCases("middle").Select(c => c.Description));
        }

        [Fact]
        public void FixturesAreFoundInTheComponentThenInTheCurrentFolder()
        {
            string component = Example.NewTempFolder();
            Directory.CreateDirectory(Path.Combine(component, "Tests", "Fixtures"));
            File.WriteAllText(Path.Combine(component, "Tests", "Fixtures", "lookup.xml"), "<fixture><other /><arrange id='first' /><arrange /></fixture>");
            string broken = Path.Combine(component, "Tests", "Fixtures", "broken.xml");
            File.WriteAllText(broken, "<fixture>");
            string current = Example.NewTempFolder();
            Directory.CreateDirectory(Path.Combine(current, "Fixtures"));
            File.WriteAllText(Path.Combine(current, "Fixtures", "fallback.xml"), "<fallback />");

            // The other element is skipped, and the first arrange child of the root is returned.
            Assert.Equal("first", FixtureHelper.GetArrangeNode(component, "lookup.xml").Attributes["id"].Value);
            Assert.Null(FixtureHelper.GetArrangeNode(component, "absent.xml"));
            // An empty name, and an element with no fixture, both give null.
            Assert.Null(FixtureHelper.GetFixture(component, ""));
            var doc = new XmlDocument();
            doc.LoadXml("<units />");
            Assert.Null(FixtureHelper.GetFixture(component, doc.DocumentElement));

            string saved = Environment.CurrentDirectory;
            try
            {
                // The file is not in the component's Tests/Fixtures, so Fixtures under the current
                // directory is searched; the directory is restored in finally because it is
                // process-wide.
                Environment.CurrentDirectory = current;
                Assert.Equal("fallback", FixtureHelper.GetFixture(component, "fallback.xml").Name);
            }
            finally
            {
                Environment.CurrentDirectory = saved;
            }

            // A fixture that does not parse is not cached: once mended it loads.
            Assert.Null(FixtureHelper.GetFixture(component, "broken.xml"));
            File.WriteAllText(broken, "<fixture />");
            Assert.Equal("fixture", FixtureHelper.GetFixture(component, "broken.xml").Name);
        }

        [Fact]
        public void ErrorCodeNamesRoundTrip()
        {
            // The names follow the two engine enums, so index and code agree where other tests
            // show them: scriptingError is 3 and noOutput is 12.
            string[] names =
            {
                "noError", "noQuestionnaire", "noControl", "scriptingError", "missingProperty", "missingContent",
                "invalidZip", "invalidXmlFile", "invalidSWFFile", "missingFile", "invalidXml", "missingCachedFile",
                "noOutput", "outputConditionError", "binaryNoDynamic", "binaryNeedsYield", "cannotCreateDirectory",
                "textNoStaticOrShare"
            };

            Assert.Equal(names, names.Select(n => Tester.ErrorCodeToString(Tester.ErrorCodeToShort(n))));
            Assert.Equal(names.Length, names.Select(Tester.ErrorCodeToShort).Distinct().Count());
            // Lookup is case-sensitive: "NoOutput" is unknown and gives 0, the noError code, while
            // an unknown number gives "undefined".
            Assert.Equal(0, Tester.ErrorCodeToShort("NoOutput"));
            Assert.Equal("undefined", Tester.ErrorCodeToString(-1));
        }
    }
}
