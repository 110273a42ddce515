/*
 * A log row of a rule (ObjectRuleId) applied to a node. FromNodeId is nullable, and names are
 * stored as text next to the ids.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ObjectRuleLog")]
    public partial class ObjectRuleLog
    {
        public virtual int? FromNodeId { get; set; }

        public virtual string FromNodeName { get; set; }

        public virtual int NodeId { get; set; }

        public virtual string NodeName { get; set; }

        public virtual int ObjectRuleId { get; set; }
    }
}
