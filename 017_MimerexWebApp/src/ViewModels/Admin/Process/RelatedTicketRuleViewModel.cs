/*
 * Form model for a rule that creates a related ticket from a process state. The enum-typed
 * properties choose where each part of the new ticket comes from, and the remaining properties
 * carry templates, variable lists for their editors, select lists, copied columns and the process
 * and state names for display.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;
using TicketStateEntity = Mimerex.WebApp.Models.Database.TicketState;

namespace Mimerex.WebApp.ViewModels.Admin.Process;

public class RelatedTicketRuleViewModel
{
    /// <summary>
    /// The requester is taken from a field of the source request or set to a specific requester.
    /// </summary>
    public enum RequesterModeForView
    {
        SourceRequestField,
        SpecificRequester,
    }

    public enum RadioModeForView
    {
        Source,
        Target,
        Custom,
    }

    public int? Id { get; set; }
    public int TicketStateId { get; set; }
    /// <summary>
    /// Defaults favour the source request field for the requester and the target side for name,
    /// solver and ticket fields.
    /// </summary>
    public RequesterModeForView requesterMode { get; set; } = RequesterModeForView.SourceRequestField;
    public RadioModeForView requestNameMode { get; set; } = RadioModeForView.Target;
    public RadioModeForView solverMode { get; set; } = RadioModeForView.Target;
    public RadioModeForView ticketFieldsMode { get; set; } = RadioModeForView.Target;
    /// <summary>
    /// These two have no initializer, so they start as Source, the enum's first member with value
    /// 0.
    /// </summary>
    public RadioModeForView initialMessageDescription { get; set; }
    public RadioModeForView initialMessageAttachments { get; set; }
    public string TicketDescriptionTemplate { get; set; }
    public Guid UniqueUploadId { get; set; }
    public int OriginalTicketStateId { get; set; }
    public IEnumerable<SelectListItem> ProcessStates { get; set; }
    public int TicketTemplateId { get; set; }
    public int RelationCompositeId { get; set; }
    public TicketRelationViewModel Relation { get; set; }
    public bool TicketNameTemplateEnabled { get; set; }
    /// <summary>
    /// The label text is looked up by the TicketNameTemplate key in the Localization resources.
    /// </summary>
    [Display(Name = nameof(Localization.TicketNameTemplate), ResourceType = typeof(Localization))]
    public string TicketNameTemplate { get; set; }
    public List<NestedDropdownListItem> TicketNameVariables { get; set; }
    public List<NestedDropdownListItem> TicketDescriptionVariables { get; set; }
    /// <summary>
    /// Nullable, so an unset requester person or column is null rather than 0.
    /// </summary>
    public int? RequesterPersonId{ get; set; }
    public int? RequesterColumnId { get; set; }
    public bool CopySolverFromSourceTicket { get; set; }
    public bool CopySolverGroupFromSourceTicket { get; set; }
    public IEnumerable<SelectListItem> ColumnsSelectList { get; set; }
    public IEnumerable<RelatedTicketRuleColumnViewModel> CopyColumns { get; set; }
    public string CopyColumnsPreview { get; set; }
    public string CopyColumnsJson { get; set; }
    /// <summary>
    /// Same resource lookup as above, keyed by Condition.
    /// </summary>
    [Display(Name = nameof(Localization.Condition), ResourceType = typeof(Localization))]
    public string SqlCondition { get; set; }
    public List<NestedDropdownListItem> SqlConditionVariables { get; set; }
    public string ProcessName { get; set; }
    public string StateName { get; set; }
    public int TemplateSectionId { get; set; }
    public IEnumerable<int> TicketTypeSectionIds { get; set; }
    public bool UserCanManageTemplate { get; set; }
    public bool Popup { get; set; }
}
