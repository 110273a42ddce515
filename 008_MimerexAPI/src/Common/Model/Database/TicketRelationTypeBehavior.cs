/*
 * Dapper.Contrib entity for dbo.TicketRelationTypeBehavior rows: a caller-assigned id and a text,
 * referenced by TicketRelationType.TicketRelationTypeBehaviorId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketRelationTypeBehavior")]
    public class TicketRelationTypeBehavior
    {
        [ExplicitKey]
        public virtual int id { get; set; }
        public virtual string _TicketRelationTypeBehavior { get; set; }
    }
}
