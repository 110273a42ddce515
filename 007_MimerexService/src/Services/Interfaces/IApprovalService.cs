using System.Collections.Generic;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Service for managing approvals in tickets.
    /// </summary>
    public interface IApprovalService
    {
        /// <summary>
        /// Returns the IDs of tickets whose approvals should now expire.
        /// </summary>
        IEnumerable<int> GetTicketIdsForExpiration();
    }
}
