using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.AM.Model.XmlExport
{
    /// <summary>
    /// One exported property kind (tblKind). The ids are the target database's and live only in
    /// memory: 0 means the kind is not resolved yet.
    /// </summary>
    public class PropertyXmlModel
    {
        [XmlIgnore]
        public int intKindId { get; set; }

        [XmlIgnore]
        public int? lintValueKindId { get; set; }

        [XmlElement]
        public string txtName { get; set; }

        [XmlElement]
        public string ColumnName { get; set; }

        [XmlElement]
        public int KindDataTypeId { get; set; }

        [XmlElement]
        public bool bolUnique { get; set; }

        [XmlElement]
        public bool bolGlobalScope { get; set; }

        [XmlElement]
        public bool bSelectOnly { get; set; }

        [XmlElement]
        public int? intFlags { get; set; }

        [XmlElement]
        public int? intOrder { get; set; }

        [XmlElement]
        public int? Precision { get; set; }

        [XmlElement]
        public string Category { get; set; }

        [XmlElement]
        public bool CleanValueByCopying { get; set; }

        /// <summary>
        /// Name of the exported property whose values this one offers (tblKind.lintValueKindId).
        /// </summary>
        [XmlElement]
        public string OthersValueListPropertyName { get; set; }

        [XmlArrayItem("Localization")]
        public List<LocalizationXmlModel> Localizations { get; set; } = new List<LocalizationXmlModel>();
    }
}
