/*
 * Carries two node id sequences, deletedNodeIds and updatedNodeIds; each is null unless set.
 */
using System.Collections.Generic;

namespace Mimerex.API.Common.Model
{
    public class MergeTicketsNodesModel
    {
        public IEnumerable<int> deletedNodeIds { get; set; }

        public IEnumerable<int> updatedNodeIds { get; set; }
    }
}
