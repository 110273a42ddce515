using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Utils;
using System.Linq;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketNode")]
    public partial class TicketNode
    {

        // The look-up the web app's commands make, through ITicketNodeRepository.
        /// <summary>The ids of the objects linked to the ticket.</summary>
        public static IEnumerable<int> GetNodes(int ticketId)
        {
            return ActionInvoker<ITicketNodeRepository>.InvokeAction(repository => repository.GetLinkedNodes(ticketId));
        }

        // The objects linked to a ticket as the ticket forms show them: a comma list of node ids.
        public static string GetNodesInCommaString(int ticketId)
        {
            return string.Join(",", ActionInvoker<ITicketNodeRepository>.InvokeAction(repository => repository.GetLinkedNodes(ticketId)));
        }

        /// <summary>
        /// Links the ticket to every node of the comma list it is not linked to yet and removes the
        /// links to nodes not in the list; both are logged under the signed-in person.
        /// </summary>
        public static void CreateAndRemoveNonExistingNodes(int ticketId, string nodeIds)
        {
            var wanted = (nodeIds ?? string.Empty).Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                .Select(int.Parse).Distinct().ToList();
            var personId = ActionInvoker<ICurrentPersonService>.InvokeAction(service => service.Get().iPersonId);

            ActionInvoker<ITicketNodeRepository>.InvokeAction(repository =>
            {
                var linked = repository.GetLinkedNodes(ticketId).ToList();
                var removed = linked.Except(wanted).ToList();
                if (removed.Any())
                {
                    repository.RemoveByNodeIds(ticketId, removed, personId);
                    repository.LogDeleted(ticketId, removed, personId);
                }
                foreach (var nodeId in wanted.Except(linked))
                {
                    repository.Create(ticketId, nodeId, personId);
                    repository.LogNew(ticketId, new[] { nodeId }, personId);
                }
            });
        }

    }
}
