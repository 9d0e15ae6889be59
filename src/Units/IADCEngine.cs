/*
 * Defines the engine contract that ADCEngine implements and ArrangeHelper drives. It also defines
 * ICase, which describes one test case by its description, fixture, arrange node and asserts node.
 */
using System.Xml;

namespace ADCUnit.Units
{
    public interface IADCEngine
    {
        bool LoadADCFile(string path);

        bool LoadSurveyXml(string surveyXml, string currentQuestion);

        bool SetProperty(string id, string value);

        bool SetBrowser(string identity, string resolution, string capabilities);

        short Compile(out string errorMessage, ref string outputId, out string head, out string placeholder, out string foot);
    }

    public interface ICase
    {
        string Description { get; }
        string Fixture { get; }
        XmlNode ArrangeNode { get; }
        XmlNode AssertsNode { get; }
    }
}
