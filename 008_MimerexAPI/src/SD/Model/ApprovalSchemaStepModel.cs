namespace Mimerex.API.SD.Model;

/// <summary>
/// An approval schema step as a ticket's approval uses it: the ticket's approval, how long the
/// step may take, who approves it and when it is approved automatically.
/// </summary>
public class ApprovalSchemaStepModel
{
    public int TicketApprovalId { get; set; }
    public double ExpirationHours { get; set; }
    public bool AutoApproveByRequester { get; set; }
    public bool AuthorityRequester { get; set; }
    public bool AutoApproveStepsSameApprover { get; set; }
    public bool bApprovalSchemaItemAuthorityManagerOfUser { get; set; }
    public bool bApprovalSchemaItemAuthorityRootManagerOfUser { get; set; }

    /// <summary>The requester's manager approves the step.</summary>
    public bool AuthorityManagerOfUser => bApprovalSchemaItemAuthorityManagerOfUser;

    /// <summary>The requester's top manager approves the step.</summary>
    public bool AuthorityRootManagerOfUser => bApprovalSchemaItemAuthorityRootManagerOfUser;
}
