/*
 * Holds three nullable node ids: NodeId, ThreatsNodeId and VulnerabilitiesNodeId.
 */
using Newtonsoft.Json;

namespace Mimerex.API.Common.Model
{
    class RiskManagementTree
    {
        public int? NodeId { get; set; }

        public int? ThreatsNodeId { get; set; }

        public int? VulnerabilitiesNodeId { get; set; }
    }
}
