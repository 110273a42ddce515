namespace Mimerex.API.SD.Model;

/// <summary>
/// Who becomes the requester of a ticket a related-ticket rule creates
/// (RelatedTicketRule.RelatedTicketRuleRequesterModeId). The numbers are not given by any file:
/// they follow the order the rule service lists the modes in.
/// </summary>
public static class RelatedTicketRuleRequesterMode
{
    public const byte ParentTicketRequester = 1;
    public const byte ParentTicketSolver = 2;
    public const byte Person = 3;
    public const byte TicketCustomColumn = 4;
}
