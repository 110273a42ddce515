/*
 * Maps dbo.TicketStatusTransitionFormColumn for Dapper.Contrib.
 * TicketState.HaveAnyRequiredOrIsFormDefinedColumns joins StatusId to a ticket state and ColumnId
 * to tColumn to decide whether a state has a transition form.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketStatusTransitionFormColumn")]
    public class TicketStatusTransitionFormColumn
    {
        public virtual int? Column { get; set; }
        public virtual int ColumnId { get; set; }
        [Key]
        public virtual int Id { get; set; }
        public virtual int Order { get; set; }
        public virtual bool Required { get; set; }
        public virtual int StatusId { get; set; }
    }
}
