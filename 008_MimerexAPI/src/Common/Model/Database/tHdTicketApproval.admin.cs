using System.Linq;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The look-up the web app's approve command makes, through ITicketApprovalItemRepository.
    /// </summary>
    public partial class tHdTicketApproval
    {
        /// <summary>
        /// The first approval item of the ticket the person may decide now; null when there is none.
        /// </summary>
        public static int? GetApprovalItemToApprove(int ticketId, int personId)
        {
            return ActionInvoker<ITicketApprovalItemRepository>.InvokeAction(repository => repository.GetItemsToApprove(ticketId, personId).FirstOrDefault()?.iHdTicketApprovalItemId);
        }
    }
}
