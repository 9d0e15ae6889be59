/*
 * Contract for registering cases from XML, looking them up by id and cloning the manager.
 */
using System.Xml;

namespace ADCUnit.Units
{
    public interface ICasesManager
    {
        bool IsExist(string id);
        void RegisterCases(XmlNode casesNode);
        ICases GetCases(string casesIds);

        ICasesManager Clone();
    }
}
