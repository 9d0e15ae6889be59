// Stand-in for the ADC engine tester control (an ActiveX control in the real setup, which
// Mono cannot host). It loads a component's Config.xml and builds an output's head, placeholder
// and foot sections from the component's resources; no script is run.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace AxADCEngineTesterLib
{
    public enum startOutputSinkErrorCode
    {
        stOsNoError = 0,
        stOsNoQuestionnaire,
        stOsNoControl,
        stOsScriptingError,
        stOsMissingProperty,
        stOsMissingContent
    }

    // Numbered after startOutputSinkErrorCode: both share one short space.
    public enum readOutputSinkErrorCode
    {
        rdOsInvalidZip = 6,
        rdOsInvalidXmlFile,
        rdOsInvalidSWFFile,
        rdOsMissingFile,
        rdOsInvalidXml,
        rdOsMissingCachedFile,
        rdOsNoOutput,
        rdOsOutputConditionError,
        rdOsBinaryNoDynamic,
        rdOsBinaryNeedsYield,
        rdOsCannotCreateDirectory,
        rdOsTextNoStaticOrShare
    }

    /// <summary>
    /// Unlike an aximp-generated wrapper, which derives from AxHost and creates the ActiveX
    /// control, this class is a plain Control: no COM object exists, OcxState is only stored, and
    /// BeginInit and EndInit do nothing.
    /// </summary>
    public class AxADCEngineTester : Control, ISupportInitialize
    {
        private string _adcFolder;
        private XElement _config;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        public AxHost.State OcxState { get; set; }

        public string ActiveQuestion { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public short LoadADCFile(string adcFolder)
        {
            _config = null;
            _variables.Clear();
            string configPath = Path.Combine(adcFolder, "Config.xml");
            if (!File.Exists(configPath))
            {
                return (short) readOutputSinkErrorCode.rdOsMissingFile;
            }
            try
            {
                _config = XDocument.Load(configPath).Root;
            }
            catch (XmlException)
            {
                return (short) readOutputSinkErrorCode.rdOsInvalidXmlFile;
            }
            _adcFolder = adcFolder;
            return 0;
        }

        public short LoadSurveyXML(string xml)
        {
            try
            {
                XDocument.Parse(xml);
            }
            catch (XmlException)
            {
                return (short) readOutputSinkErrorCode.rdOsInvalidXml;
            }
            return 0;
        }

        public short SetVariable(string id, string value)
        {
            _variables[id] = value;
            return 0;
        }

        // The resources are the same for every browser here.
        public void SetBrowser(string identity, string resolution, string capabilities)
        {
        }

        public short Compile(ref string errorMessage, ref string outputId, ref string head, ref string placeholder, ref string foot)
        {
            if (_config == null)
            {
                errorMessage = "No ADC is loaded";
                return (short) startOutputSinkErrorCode.stOsNoControl;
            }

            XElement outputs = Children(_config, "outputs").FirstOrDefault();
            List<XElement> outputList = outputs == null ? new List<XElement>() : Children(outputs, "output").ToList();
            if (outputId == "")
            {
                string defaultOutput = (string) outputs?.Attribute("defaultOutput");
                XElement first = outputList.FirstOrDefault();
                outputId = defaultOutput ?? (first == null ? "" : (string) first.Attribute("id") ?? "");
            }

            string id = outputId;
            XElement output = outputList.FirstOrDefault(o => (string) o.Attribute("id") == id);
            if (output == null)
            {
                errorMessage = "The output `" + id + "` does not exist";
                return (short) readOutputSinkErrorCode.rdOsNoOutput;
            }

            foreach (XElement content in Children(output, "content"))
            {
                string mode = (string) content.Attribute("mode") ?? "";
                string fileName = (string) content.Attribute("fileName") ?? "";
                string path = Path.Combine(_adcFolder, "resources", mode, fileName);
                if (!File.Exists(path))
                {
                    errorMessage = "The file `" + mode + "/" + fileName + "` does not exist";
                    return (short) readOutputSinkErrorCode.rdOsMissingFile;
                }

                string text = File.ReadAllText(path);
                if (mode == "dynamic")
                {
                    text = Regex.Replace(text, @"\{\{(\w+)\}\}",
                        m => _variables.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);
                }

                switch ((string) content.Attribute("position"))
                {
                    case "head":
                        head += text;
                        break;
                    case "placeholder":
                        placeholder += text;
                        break;
                    case "foot":
                        foot += text;
                        break;
                }
            }
            return 0;
        }

        public void GetErrorInfo(ref int line, ref int charOffset, ref int charCount, ref string codeSnippet)
        {
            line = 0;
            charOffset = -1;
            charCount = 0;
            codeSnippet = "";
        }

        private static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }
    }
}
