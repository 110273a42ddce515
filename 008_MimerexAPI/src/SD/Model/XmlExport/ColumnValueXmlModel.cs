/*
 * Shapes one column value for XML export and import, nesting child values and localizations as
 * arrays that start empty.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class ColumnValueXmlModel
    {
        /// <summary>
        /// NewColumnValueId is left out of the XML, while iColumnValueId is written as an attribute
        /// rather than an element.
        /// </summary>
        [XmlIgnore]
        public int NewColumnValueId { get; set; }
        [XmlAttribute]
        public int iColumnValueId { get; set; }
        public string Value { get; set; }
        public string ValueShort { get; set; }
        public double nOrder { get; set; }
        public string Extra1 { get; set; }

        [XmlArrayItem("ColumnValue")]
        public ColumnValueXmlModel[] ChildValues { get; set; } = new ColumnValueXmlModel[] { };

        [XmlArrayItem("ColumnValueLocalization")]
        public ColumnValueLocalizationXmlModel[] ColumnValueLocalizations { get; set; } = new ColumnValueLocalizationXmlModel[]
        { };
    }
}
