using Microsoft.Data.SqlClient;

namespace Mimerex.Apps.API
{
    /// <summary>
    /// Custom app hooks on a ticket's approval: approved, rejected, approvers added or canceled.
    /// </summary>
    public interface ITicketApprovalAutoAction : ICustomWS
    {
        void OnApproved(SqlConnection con, SqlTransaction trans, int ticketId, int approvalItemId);

        void OnRejected(SqlConnection con, SqlTransaction trans, int ticketId, int approvalItemId);

        void OnApproverAdded(SqlConnection con, SqlTransaction trans, int ticketId, int[] approvalItemIds);

        void OnApproverCanceled(SqlConnection con, SqlTransaction trans, int ticketId, int[] approvalItemIds);
    }
}
