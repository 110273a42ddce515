/*
 * Ticket state as read and written by XmlSerializer, with its transitions, approval settings, form
 * layout, documents and localizations nested as arrays. The id attribute carries the state's id
 * from the XML, while NewTicketStateId stays out of the XML and is what GetNewStateIdOrDefault
 * returns for a matching id. Ids that point at other states, such as the On...StateId fields and
 * AllowedTransitions, are stored as they appear in the XML.
 */
using Mimerex.API.SD.Model.XmlExport.Localizations;
using System.Xml.Serialization;

namespace Mimerex.API.SD.Model.XmlExport
{
    public class TicketStateXmlModel
    {
        /// <summary>
        /// Never serialized, so after deserialization it is 0 until code sets it.
        /// </summary>
        [XmlIgnore]
        public int NewTicketStateId { get; set; }
        /// <summary>
        /// Written as the attribute id, which GetNewStateIdOrDefault matches against.
        /// </summary>
        [XmlAttribute]
        public int id { get; set; }
        public string? TicketState { get; set; }
        public string? Description { get; set; }
        public string? SolverInstructions { get; set; }
        public int Order { get; set; }
        public int TicketStateBehaviorId { get; set; }
        public bool TransitToAllStates { get; set; }
        public bool ApprovalAutoStart { get; set; }
        public bool IsApprovalState { get; set; }
        public int? OnRejectedStateId { get; set; }
        public int? OnApprovalStateId { get; set; }
        public int? OnCanceledStateId { get; set; }
        public int? OnExpiredStateId { get; set; }
        /// <summary>
        /// Left out of the XML; only the schema name and person name travel with the state.
        /// </summary>
        [XmlIgnore]
        public int? ApprovalSchemaId { get; set; }
        public string? ApprovalSchemaName { get; set; }
        public string? ApprovalPersonName { get; set; }
        public double? ApprovalExpirationHours { get; set; }
        public bool CloseAfterSolution { get; set; }
        public string? CustomMessageForApproverTemplate { get; set; }
        public bool SendNotificationForRequester { get; set; }
        public string? CustomNotificationForRequesterTemplate { get; set; }
        public bool PauseSla { get; set; }
        public bool DisplayCommandMoveToService { get; set; }
        public bool DisplayCommandAssignToSolver { get; set; }
        public bool DisplayCommandNewObject { get; set; }
        public bool DisplayCommandMoveObjects { get; set; }
        public int? SolverGroupRoleId { get; set; }
        /// <summary>
        /// Each id is written as its own TransitionToStateId element; the empty default means a
        /// missing element yields an empty array, not null.
        /// </summary>
        [XmlArrayItem("TransitionToStateId")]
        public int[] AllowedTransitions { get; set; } = [];
        /// <summary>
        /// Without XmlArrayItem the serializer uses its default element name for each int.
        /// </summary>
        public int[] RequiredColumns { get; set; } = [];
        [XmlArrayItem("Document")]
        public DocumentXmlModel[] SolverInstructionsDocuments { get; set; } = [];
        [XmlArrayItem("TicketStateLocalization")]
        public TicketStateLocalizationXmlModel[] TicketStateLocalizations { get; set; } = [];
        [XmlArrayItem("RelatedTicketRule")]
        public RelatedTicketRuleXmlModel[] RelatedTicketRules { get; set; } = [];
        [XmlArrayItem("RelatedTicketRuleDocuments")]
        public DocumentXmlModel[] RelatedTicketRuleDocuments { get; set; } = [];
        [XmlArrayItem("ColumnValue")]
        public CustomColumnValueXmlModel[] ColumnValues { get; set; } = [];
        public FormScriptExtensionXmlModel? TicketStateFormScriptExtension { get; set; }
        [XmlArrayItem("TicketStateFormColumn")]
        public TicketStateFormColumnXmlModel[] TicketStateFormColumns { get; set; } = [];
        [XmlArrayItem("TicketStateFormSection")]
        public TicketStateFormSectionXmlModel[] TicketStateFormSections { get; set; } = [];
        [XmlArrayItem("TicketStateFormTextBlock")]
        public TicketStateFormTextBlockXmlModel[] TicketStateFormTextBlocks { get; set; } = [];
        [XmlArrayItem("TicketStateFormTextBlockDocument")]
        public DocumentXmlModel[] TicketStateFormTextBlockDocuments { get; set; } = [];

        /// <summary>
        /// Takes the first state whose id equals stateId and returns its NewTicketStateId,
        /// otherwise returns stateId unchanged. With states id 5 → new 42, stateId 5 gives 42, 7
        /// gives 7, and null matches nothing and gives null. A matched state whose new id was never
        /// set gives 0.
        /// </summary>
        public static int? GetNewStateIdOrDefault(TicketStateXmlModel[] allStates, int? stateId)
        {
            var state = allStates.FirstOrDefault(x => x.id == stateId);
            if (state != null)
                return state.NewTicketStateId;

            return stateId;
        }
    }
}
