/*
 * Carries the input for moving a ticket to another state: comments and attachments for the
 * approver, the requester and the solver, their upload ids, solver-change choices, a message and
 * work cost. The ticket-and-state constructor passes the ticket id to the base model and then
 * calls LoadStuff. The parameterless constructor leaves every value empty. Execute does nothing
 * here. A static helper runs a SQL query to check whether a state's requester notification
 * template, in the current person's locale, contains the requester-comment placeholder.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Dapper;

namespace Mimerex.WebApp.Models.SD.Ticket;

public class ChangeTicketStateModel : RequiredColumnsModel
{
    public int StateId { get; set; }

    public string StateName { get; set; }

    public bool DontShowWarning { get; set; }

    [Display(ResourceType = typeof(Localization), Name = $"{nameof(Localization.CommentForApprover)}")]
    public string ApprovalNotice { get; set; }

    public AttachmentsModel AttachmentsForApproval { get; set; }

    public System.Guid UniqueUploadIdForApproval { get; set; }

    public bool ShowCommentForApproval { get; set; }

    [Display(ResourceType = typeof(Localization), Name = $"{nameof(Localization.CommentForRequester)}")]
    public string RequesterNotice { get; set; }

    public AttachmentsModel AttachmentsForRequester { get; set; }

    public System.Guid UniqueUploadIdForRequester { get; set; }

    public bool ShowCommentForRequester { get; set; }

    public bool ChangeSolver { get; set; }
    public bool ReturnToMainSolver { get; set; }
    public int? NewSolverId { get; set; }

    public int? NewSolverGroupId { get; set; }

    public string Message { get; set; }

    public WorkTimeCostModel Cost { get; set; }

    public AttachmentsModel AttachmentsForSolver { get; set; }

    public System.Guid UniqueUploadIdForSolver { get; set; }
    public bool IsDetail { get; set; }

    public string RequesterLanguageAbbr { get; set; }
    public string ServiceLanguageAbbr { get; set; }

    public ChangeTicketStateModel() { }

    public ChangeTicketStateModel(int ticketId, int stateId) : base(ticketId)
    {
        // StateId is assigned before LoadStuff is called, so it is already set while that call
        // runs.
        StateId = stateId;
        LoadStuff();
    }

    /// <summary>
    /// Overridden as a no-op, so calling Execute on this model performs no action.
    /// </summary>
    public override void Execute() { }

    public static bool IsCommentForRequesterEnabledForState(int ticketId, int stateId)
    {
        var template = string.Empty;
        using (var scope = ConnectionScope.Get())
        {
            // The state is tied to the ticket through the ticket type of the ticket's section.
            // Removed states, states without requester notification and other locales are filtered
            // out.
            var sql = @"select ts.LocalizedNotificationForRequesterTemplate as template
                from vTicketStateLoc ts
                inner join tHdSection s on s.TicketTypeId = ts.TicketTypeId
                inner join tHdTicket t on t.liHdTicketHdSectionId = s.iHdSectionId
                where t.iHdTicketId = @ticketId and ts.id = @stateId and ts.Removed IS NULL and SendNotificationForRequester = 1 and ts.TicketStateLocaleId = @localeId";

            // SingleOrDefault gives null when no row matches and throws when more than one row
            // matches.
            template = scope.Connection.Query<string>(sql, new { ticketId, stateId, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).SingleOrDefault();
        }

        // No matching template yields false; otherwise the result depends only on whether the
        // wrapped CommentForRequester name appears in the template text.
        return template != null && template.Contains($"{nameof(Localization.CommentForRequester).Wrap()}");
    }
}
