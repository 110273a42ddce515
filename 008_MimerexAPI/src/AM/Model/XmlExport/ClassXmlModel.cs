using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    /// <summary>
    /// One exported object class (tblClass) with the names of its properties.
    /// </summary>
    public class ClassXmlModel
    {
        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public string NameTemplate { get; set; }

        [XmlElement]
        public bool IsComputer { get; set; }

        [XmlElement]
        public IconXmlModel? Icon { get; set; }

        [XmlArrayItem("Property")]
        public List<string> ClassProperties { get; set; } = new List<string>();

        [XmlArrayItem("Localization")]
        public List<LocalizationXmlModel> Localizations { get; set; } = new List<LocalizationXmlModel>();

        /// <summary>
        /// The target database's class id, set while importing.
        /// </summary>
        [XmlIgnore]
        public int? ClassId { get; set; }

        [XmlIgnore]
        public int? DefaultObjectTemplateNodeId { get; set; }

        /// <summary>
        /// True when the import created the class.
        /// </summary>
        [XmlIgnore]
        public bool IsNew { get; set; }
    }
}
