/*
 * Behaviour ids 100 to 104. Two are enum members and three are int constants.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.NodeRelationTypeBehavior")]
    public partial class NodeRelationTypeBehavior
    {
        public enum Behavior
        {
            Targets_Is_targeted_by = 100,
            RiskManagement = 104
        }

        /// <summary>
        /// Ids 101 to 103 are plain int constants, so callers compare them as ints rather than as
        /// Behavior values.
        /// </summary>
        public const int DirectThreatToAssetRelation = 101;
        public const int ThreatToVulnerabilityRelationId = 102;
        public const int VulnerabilityToAssetRelationId = 103;
    }
}
