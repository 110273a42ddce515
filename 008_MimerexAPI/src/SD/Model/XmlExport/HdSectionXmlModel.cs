/*
 * Describes a service section for XML export and import, with its settings, form layout,
 * notifications, email templates, custom values, localizations and embedded documents. Sections
 * nest through ChildHdSections, so an export forms a tree. GetIdInImport walks that tree by
 * section name and returns NewSectionId, a value not read from XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class HdSectionXmlModel
    {
        /// <summary>
        /// Excluded from XML, so after deserialization it stays 0 until code sets it, and
        /// GetIdInImport reads 0 as not found.
        /// </summary>
        [XmlIgnore]
        public int NewSectionId { get; set; }

        [XmlAttribute]
        public int iHdSectionId { get; set; }
        public string sHdSection { get; set; }
        public string sHdSectionShort { get; set; }
        public string mHdSectionDesc { get; set; }
        public string DescriptionHtml { get; set; }
        public string ObjectsFieldName { get; set; }
        public string DescriptionFieldName { get; set; }
        public double? nHdSectionOrder { get; set; }
        public string sHdSectionEmail { get; set; }
        public string sHdSectionMessageTagPrefix { get; set; }
        public string sHdSectionMessageTagSuffix { get; set; }
        public string sHdSectionPhone { get; set; }
        public string sHdSectionUserShowFields { get; set; }

        public double? nHdSectionUserReopenDays { get; set; }

        public bool bHdSectionHdTicketUserRead { get; set; }

        public bool GuestCanSeeTickets { get; set; }

        public bool bHdSectionFolder { get; set; }
        /// <summary>
        /// Defaults to true, so XML lacking this element still deserializes as true, while the
        /// other bool flags default to false.
        /// </summary>
        public bool UserManagerCanReadTickets { get; set; } = true;

        public string sHdSectionNewHdTicketUrl { get; set; }
        public string sHdSectionHdTicketCustomWorkflowUrl { get; set; }
        public int TicketTypeId { get; set; }
        public bool UseFeedback { get; set; }
        public string CustomFeedbackUrl { get; set; }
        public int? TileColor { get; set; }
        public int TileType { get; set; }
        public int? DefaultLanguageId { get; set; }
        public string DefaultTimeZone { get; set; }
        public bool CreateNewFollowingRequest { get; set; }
        public string CreateNewFollowingRequestToSection { get; set; }
        public bool ShowInServiceCatalog { get; set; }
        public bool ForceUseSolverLicense { get; set; }
        public string Keywords { get; set; }
        public string TargetHdSection { get; set; }
        public int SlaRightsSectionId { get; set; }
        public int LibraryIconId { get; set; }
        public string TicketNameTemplate { get; set; }
        public int? DefaultTicketTemplateId { get; set; }
        public TicketTemplateXmlModel DefaultTicketTemplate { get; set; }

        /// <summary>
        /// Array members start empty, so code can loop over a section without null checks unless
        /// something assigns null.
        /// </summary>
        [XmlArrayItem("NewTicketFormColumn")]
        public NewTicketFormColumnXmlModel[] NewTicketFormColumns { get; set; } = new NewTicketFormColumnXmlModel[] { };

        /// <summary>
        /// These item element names are plural, unlike the singular names on the other arrays;
        /// changing them changes the XML format.
        /// </summary>
        [XmlArrayItem("NewTicketFormSections")]
        public NewTicketFormSectionXmlModel[] NewTicketFormSections { get; set; } = new NewTicketFormSectionXmlModel[] { };

        [XmlArrayItem("NewTicketFormTextBlocks")]
        public NewTicketFormTextBlockXmlModel[] NewTicketFormTextBlocks { get; set; } = new NewTicketFormTextBlockXmlModel[] { };

        public NotificationSettingsXmlModel NotificationSettings { get; set; }

        public FormScriptExtensionXmlModel FormScriptExtension { get; set; }

        [XmlArrayItem("ColumnValue")]
        public CustomColumnValueXmlModel[] ColumnValues { get; set; } = new CustomColumnValueXmlModel[] { };

        [XmlArrayItem("EmailTemplate")]
        public EmailTemplateXmlModel[] EmailTemplates { get; set; } = new EmailTemplateXmlModel[] { };

        /// <summary>
        /// Child sections reuse this class, so the tree can be of any depth.
        /// </summary>
        [XmlArrayItem("HdSection")]
        public HdSectionXmlModel[] ChildHdSections { get; set; } = new HdSectionXmlModel[] { };

        [XmlArrayItem("HdSectionLocalization")]
        public HdSectionLocalizationXmlModel[] HdSectionLocalizations { get; set; } = new HdSectionLocalizationXmlModel[] { };


        [XmlArrayItem("NewTicketFormTextBlockDocuments")]
        public DocumentXmlModel[] NewTicketFormTextBlockDocuments { get; set; } = new DocumentXmlModel[] { };

        /// <summary>
        /// Depth-first: a section's own name is checked before its children, so the first match in
        /// document order wins. A name match whose NewSectionId is still 0 ends the search with 0,
        /// even if a later section with that name has an id; a child search returning 0 lets the
        /// loop go on.
        /// </summary>
        public static int GetIdInImport(string name, List<HdSectionXmlModel> imported)
        {
            foreach(var item in imported)
            {
                if (item.sHdSection == name)
                    return item.NewSectionId;

                var childId = GetIdInImport(name, new List<HdSectionXmlModel>(item.ChildHdSections));
                if (childId != 0)
                    return childId;
             }

            return 0;
        }
    }
}
