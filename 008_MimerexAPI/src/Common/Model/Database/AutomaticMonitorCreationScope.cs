/*
 * Dapper.Contrib row type for dbo.AutomaticMonitorCreationScope, each row naming one ParentNodeId
 * under a database-generated Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.AutomaticMonitorCreationScope")]
    public class AutomaticMonitorCreationScope
    {
        [Key]
        public virtual int Id { get; set; }
        public virtual int ParentNodeId { get; set; }
    }
}
