/*
 * Is the XML root named MimerexConfiguration, holding lists of sections, icons, ticket types,
 * columns and templates, plus LCID and model version attributes.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    [XmlRoot("MimerexConfiguration")]
    public class MimerexConfigurationXmlModel
    {
        public const int ActualModelVersion = 2;

        [XmlAttribute]
        public int LCID { get; set; }

        /// <summary>
        /// These lists have no initializer, so each stays null when its element is missing from the
        /// XML.
        /// </summary>
        [XmlArrayItem("HdSection")]
        public List<HdSectionXmlModel> HdSections { get; set; }

        [XmlArrayItem("LibraryIcon")]
        public List<IconXmlModel> LibraryIcons { get; set; }

        [XmlArrayItem("TicketType")]
        public List<TicketTypeXmlModel> TicketTypes { get; set; }

        [XmlArrayItem("Column")]
        public List<ColumnXmlModel> Columns { get; set; }

        [XmlArrayItem("TicketTemplate")]
        public List<TicketTemplateXmlModel> TicketTemplates { get; set; }

        /// <summary>
        /// Defaults to ActualModelVersion, 2, so a new export is stamped 2 and a file without the
        /// attribute also reads as 2.
        /// </summary>
        [XmlAttribute]
        public int ModelVersion { get; set; } = ActualModelVersion;

    }
}
