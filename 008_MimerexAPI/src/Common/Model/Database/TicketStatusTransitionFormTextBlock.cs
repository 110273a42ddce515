/*
 * Maps dbo.TicketStatusTransitionFormTextBlock for Dapper.Contrib, an HTML block placed by order,
 * column and span. Any row for a StatusId counts as a transition form in
 * HaveAnyRequiredOrIsFormDefinedColumns.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketStatusTransitionFormTextBlock")]
    public class TicketStatusTransitionFormTextBlock
    {
        public virtual int? ColSpan { get; set; }
        public virtual int? Column { get; set; }
        [Key]
        public virtual int Id { get; set; }
        public virtual int Order { get; set; }
        public virtual int StatusId { get; set; }
        public virtual string TextHtml { get; set; }
    }
}
