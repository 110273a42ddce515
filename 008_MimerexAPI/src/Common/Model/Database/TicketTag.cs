/*
 * Maps a dbo.TicketTag row that ties a ticket, a person and a tag type, with a generated id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTag")]
    public class TicketTag
    {
        [Key]
        public virtual int id { get; set; }
        public virtual int PersonId { get; set; }
        public virtual int TicketId { get; set; }
        public virtual int TicketTagTypeId { get; set; }
    }
}
