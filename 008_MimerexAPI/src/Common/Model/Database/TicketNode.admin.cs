using System.Collections.Generic;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The look-up the web app's commands make, through ITicketNodeRepository.
    /// </summary>
    public partial class TicketNode
    {
        /// <summary>The ids of the objects linked to the ticket.</summary>
        public static IEnumerable<int> GetNodes(int ticketId)
        {
            return ActionInvoker<ITicketNodeRepository>.InvokeAction(repository => repository.GetLinkedNodes(ticketId));
        }
    }
}
