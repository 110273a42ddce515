/*
 * Pairs a property name with its mandatory and inheritable flags and one value, all serialized as
 * XML elements.
 */
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class ValuatedPropertyXmlModel
    {
        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public bool IsMandatory { get; set; }

        [XmlElement]
        public bool IsInheritable { get; set; }

        [XmlElement]
        public PropertyValueXmlModel Value { get; set; }
    }
}
