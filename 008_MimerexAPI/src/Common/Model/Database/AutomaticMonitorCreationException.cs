/*
 * Dapper.Contrib row type for dbo.AutomaticMonitorCreationException, each row naming one ClassId
 * under a database-generated Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.AutomaticMonitorCreationException")]
    public class AutomaticMonitorCreationException
    {
        public virtual int ClassId { get; set; }
        [Key]
        public virtual int Id { get; set; }
    }
}
