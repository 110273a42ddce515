/*
 * Dapper.Contrib row type for dbo.AutomaticMonitorCreation with three switches; its byte Id is an
 * explicit key that the caller supplies on insert.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.AutomaticMonitorCreation")]
    public class AutomaticMonitorCreation
    {
        public virtual bool CreateAnywhere { get; set; }
        [ExplicitKey]
        public virtual byte Id { get; set; }
        public virtual bool IsEnabled { get; set; }
        public virtual bool PlaceAlongside { get; set; }
    }
}
