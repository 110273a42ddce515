namespace Mimerex.WebApp.Shared.Enums;

/// <summary>
/// Possibility of approvals for a ticket
/// </summary>
public enum ApprovalResult
{
    /// <summary>
    /// No approval
    /// </summary>
    NA = 1,

    /// <summary>
    /// Approval accepted
    /// </summary>
    Accepted,

    /// <summary>
    /// Approval rejected
    /// </summary>
    Rejected,

    /// <summary>
    /// Approval expired
    /// </summary>
    Expired,

    /// <summary>
    /// Approval canceled
    /// </summary>
    Canceled
}
