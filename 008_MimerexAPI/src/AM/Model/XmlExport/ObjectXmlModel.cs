using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    /// <summary>
    /// One exported object (tblNode) with its property values and, when a subtree is exported,
    /// its children.
    /// </summary>
    public class ObjectXmlModel
    {
        [XmlElement]
        public int intNodeId { get; set; }

        /// <summary>
        /// Set only while importing; the parent comes from where the object sits in the XML.
        /// </summary>
        [XmlIgnore]
        public int? lintParentId { get; set; }

        [XmlElement]
        public string txtName { get; set; }

        [XmlElement]
        public bool IsActive { get; set; }

        [XmlElement]
        public bool IsDiscarded { get; set; }

        [XmlElement]
        public bool IsTemplate { get; set; }

        [XmlElement]
        public bool IsDefault { get; set; }

        [XmlElement]
        public int ClassId { get; set; }

        [XmlElement]
        public string ClassName { get; set; }

        [XmlElement]
        public string ParentName { get; set; }

        /// <summary>
        /// The name with the parent's full name before it, as the import report lists it.
        /// </summary>
        [XmlIgnore]
        public string FullName => string.IsNullOrEmpty(ParentName) ? txtName : ParentName + "/" + txtName;

        [XmlArrayItem("Property")]
        public List<ValuatedPropertyXmlModel> Properties { get; set; } = new List<ValuatedPropertyXmlModel>();

        [XmlArrayItem("Object")]
        public List<ObjectXmlModel> ChildObjects { get; set; } = new List<ObjectXmlModel>();
    }
}
