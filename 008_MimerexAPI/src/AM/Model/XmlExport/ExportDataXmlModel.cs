/*
 * Holds the data part of an object export as four lists: objects, properties, classes and property
 * value lists. XmlSerializer writes each list as an array whose items use the given element names,
 * and each list starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    public class ExportDataXmlModel
    {
        [XmlArrayItem("Objects")]
        public List<ObjectXmlModel> Objects { get; set; } = new List<ObjectXmlModel>();

        [XmlArrayItem("Properties")]
        public List<PropertyXmlModel> Properties { get; set; } = new List<PropertyXmlModel>();

        [XmlArrayItem("Classes")]
        public List<ClassXmlModel> Classes { get; set; } = new List<ClassXmlModel>();

        [XmlArrayItem("PropertyValueLists")]
        public List<PropertyValueListXmlModel> PropertyValueLists { get; set; } = new List<PropertyValueListXmlModel>();
    }
}
