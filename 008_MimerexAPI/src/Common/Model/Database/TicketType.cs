/*
 * Maps dbo.TicketType for Dapper.Contrib: a ticket type's name in _TicketType, description,
 * behavior and node health impact ids, and an optional BackResolveDeadlineHours.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketType")]
    public partial class TicketType
    {
        public virtual string _TicketType { get; set; }

        public virtual double? BackResolveDeadlineHours { get; set; }

        public virtual int? CustomField1 { get; set; }

        public virtual string Description { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int TicketTypeBehaviorId { get; set; }

        public virtual int TicketTypeNodeHealthImpactId { get; set; }
    }
}
