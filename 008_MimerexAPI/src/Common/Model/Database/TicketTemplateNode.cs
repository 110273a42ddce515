/*
 * Maps dbo.TicketTemplateNode: each row pairs one TicketTemplateId with one NodeId under a
 * generated id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTemplateNode")]
    public partial class TicketTemplateNode
    {
        [Key]
        public virtual int id { get; set; }

        public virtual int NodeId { get; set; }

        public virtual int TicketTemplateId { get; set; }
    }
}
