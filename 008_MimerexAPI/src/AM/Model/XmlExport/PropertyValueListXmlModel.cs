/*
 * Groups the value list of one property, named by PropertyName; each value is serialized as a
 * ValueListValues element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class PropertyValueListXmlModel
    {
        [XmlElement]
        public string PropertyName { get; set; }

        [XmlArrayItem("ValueListValues")]
        public List<PropertyValueXmlModel> Values { get; set; } = new List<PropertyValueXmlModel>();
    }
}
