/*
 * Applies a test's arrange XML to an engine. It first picks the survey, browser, output and
 * properties elements out of the arrange node, then sends them to the engine in a fixed order:
 * survey, then browser settings, then each property. ParseBrowser turns the browser element into
 * the three comma-separated strings that SetBrowser takes. The output element only changes the
 * caller's outputId; nothing is sent to the engine for it.
 */
using System.Xml;
using AxADCEngineTesterLib;

namespace ADCUnit.Units
{
    public class ArrangeHelper
    {
        public static void Arrange(XmlNode arrangeNode, ref string outputId, ref IADCEngine adcEngine)
        {
            if (arrangeNode == null)
            {
                return;
            }

            XmlNode survey = null;
            XmlNode browser = null;
            XmlNode properties = null;

            // Only direct children are scanned, and names match case-sensitively, so "Survey" must
            // be capitalised while the other names are lowercase. If a name occurs more than once,
            // the last one wins.
            for (var i = 0; i < arrangeNode.ChildNodes.Count; i++)
            {
                var node = arrangeNode.ChildNodes[i];
                if (node.Name == "browser")
                {
                    browser = node;
                }

                if (node.Name == "Survey")
                {
                    survey = node;
                }

                if (node.Name == "output" && node.Attributes != null && node.Attributes["id"] != null)
                {
                    outputId = node.Attributes["id"].Value;
                }

                if (node.Name == "properties")
                {
                    properties = node;
                }
            }

            // The whole survey element, including its own tag, is passed as XML, and its
            // CurrentQuestion attribute (or an empty string) is passed along as the current
            // question.
            if (survey != null)
            {
                var currentQuestion = "";
                if (survey.Attributes != null && survey.Attributes["CurrentQuestion"] != null)
                {
                    currentQuestion = survey.Attributes["CurrentQuestion"].Value;
                }
                adcEngine.LoadSurveyXml(survey.OuterXml, currentQuestion);
            }

            if (browser != null)
            {
                ParseBrowser(browser, ref adcEngine);
            }

            if (properties == null)
            {
                return;
            }
            // Properties are sent one by one in document order; children that are not property
            // elements with an id are skipped.
            for (var i = 0; i < properties.ChildNodes.Count; i++)
            {
                var node = properties.ChildNodes[i];

                if (node.Name != "property" || node.Attributes == null) continue;
                if (node.Attributes == null || node.Attributes["id"] == null) continue;

                var propertyId = node.Attributes["id"].Value;
                var valueString = "";
                // Only a first child named value supplies the text; otherwise the property is set
                // to an empty string.
                if (node.HasChildNodes && node.ChildNodes[0].Name == "value")
                {
                    valueString = node.ChildNodes[0].InnerText;
                }
                adcEngine.SetProperty(propertyId, valueString);
            }
        }

        private static void ParseBrowser(XmlNode browser, ref IADCEngine adcEngine)
        {
            var identity = "";
            if (browser.Attributes != null)
            {
                // Recognised attributes are joined in attribute order and others are dropped. For
                // example, name="demo" version="5" mobile="false" gives
                // name:"demo",version:5,mobile:false; only name, os and userAgent are quoted.
                foreach (XmlAttribute attribute in browser.Attributes)
                {
                    var s = "";
                    switch (attribute.Name)
                    {
                        case "name":
                            s = "name:\"" + attribute.Value + "\"";
                            break;
                        case "version":
                            s = "version:" + attribute.Value;
                            break;
                        case "os":
                            s = "os:\"" + attribute.Value + "\"";
                            break;
                        case "mobile":
                            s = "mobile:" + attribute.Value;
                            break;
                        case "userAgent":
                            s = "userAgent:\"" + attribute.Value + "\"";
                            break;
                    }
                    if (s.Length <= 0) continue;
                    if (identity.Length > 0)
                    {
                        identity += ",";
                    }
                    identity += s;
                }
            }

            var resolution = "";
            var capabilities = "";
            // A support or pluginVersion child needs both name and value attributes. For example,
            // support name="cookies" value="true" plus pluginVersion name="player" value="11"
            // gives cookies:true,player:"11".
            for (var i = 0; i < browser.ChildNodes.Count; i++)
            {
                var node = browser.ChildNodes[i];
                if ((node.Name == "support" || node.Name == "pluginVersion") && node.Attributes != null &&
                    node.Attributes["name"] != null && node.Attributes["value"] != null)
                {
                    if (capabilities.Length > 0)
                    {
                        capabilities += ",";
                    }
                    var valueString = node.Attributes["value"].Value;
                    if (node.Name == "pluginVersion")
                    {
                        valueString = "\"" + valueString + "\"";
                    }
                    capabilities += node.Attributes["name"].Value + ":" + valueString;
                }

                if (node.Name != "resolution" || node.Attributes == null) continue;
                // Every attribute of every resolution child is appended. For example, width="800"
                // height="600" gives width:800,height:600.
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    if (resolution.Length > 0)
                    {
                        resolution += ",";
                    }
                    resolution += attribute.Name + ":" + attribute.Value;
                }
            }

            adcEngine.SetBrowser(identity, resolution, capabilities);
        }
    }
}
