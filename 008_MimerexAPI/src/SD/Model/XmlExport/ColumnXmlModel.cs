/*
 * Describes a column definition for XML export and import, with its data type, length, precision,
 * ordering, role name and integration flag, and its values and localizations as nested arrays that
 * start empty.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class ColumnXmlModel
    {
        /// <summary>
        /// NewColumnId and RoleId are kept out of the XML; RoleName is written instead of RoleId,
        /// and iColumnId goes out as an attribute.
        /// </summary>
        [XmlIgnore]
        public int NewColumnId { get; set; }
        [XmlIgnore]
        public int? RoleId { get; set; }

        [XmlAttribute]
        public int iColumnId { get; set; }
        public string sTable { get; set; }
        public string sColumn { get; set; }
        public string sTitle { get; set; }
        public string mDescription { get; set; }
        public double nOrder { get; set; }
        public bool bUseColumnValue { get; set; }
        public bool Multiline { get; set; }
        public bool Localize { get; set; }
        public string DataType { get; set; }
        public int? DataLength { get; set; }
        public string RoleName { get; set; }
        public int? Precision { get; set; }
        public bool IncludeInIntegrations { get; set; }

        [XmlArrayItem("ColumnValue")]
        public ColumnValueXmlModel[] ColumnValues { get; set; } = new ColumnValueXmlModel[] { };

        [XmlArrayItem("ColumnLocalization")]
        public ColumnLocalizationXmlModel[] ColumnLocalizations { get; set; } = new ColumnLocalizationXmlModel[] { };
    }
}
