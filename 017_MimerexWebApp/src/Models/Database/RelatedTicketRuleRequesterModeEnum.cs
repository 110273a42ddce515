using Mimerex.API.SD.Model;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// RelatedTicketRule.RelatedTicketRuleRequesterModeId as the web app's rule editor names it;
    /// the numbers are those of the API's RelatedTicketRuleRequesterMode.
    /// </summary>
    public enum RelatedTicketRuleRequesterModeEnum : byte
    {
        ContactPerson = RelatedTicketRuleRequesterMode.ParentTicketRequester,
        SolverPerson = RelatedTicketRuleRequesterMode.ParentTicketSolver,
        SpecificRequester = RelatedTicketRuleRequesterMode.Person,
        AnyPersonField = RelatedTicketRuleRequesterMode.TicketCustomColumn
    }

    /// <summary>
    /// Names of the tables a tColumn row can belong to (its sTable).
    /// </summary>
    public enum TableEnum
    {
        tHdTicket
    }
}
