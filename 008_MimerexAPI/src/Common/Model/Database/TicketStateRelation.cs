/*
 * Maps a dbo.TicketStateRelation row that links a begin ticket state to an end ticket state.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketStateRelation")]
    public class TicketStateRelation
    {
        public virtual int BeginTicketStateId { get; set; }
        public virtual int EndTicketStateId { get; set; }
        [Key]
        public virtual int id { get; set; }
    }
}
