using Mimerex.API.SD.Model;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's names for who becomes the requester of a ticket a related-ticket rule creates
    /// (RelatedTicketRule.RelatedTicketRuleRequesterModeId). The numbers are those the rule service
    /// of 008 reads: the contact person is the parent ticket's requester, the solver person its
    /// solver, any person field a person column of the parent ticket, and a specific requester the
    /// rule's own person.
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
