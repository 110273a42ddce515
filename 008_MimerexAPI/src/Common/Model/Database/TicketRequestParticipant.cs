/*
 * Dapper.Contrib entity for dbo.TicketRequestParticipant rows, pairing a PersonId with a TicketId;
 * the pair is the key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketRequestParticipant")]
    public class TicketRequestParticipant
    {
        [ExplicitKey]
        public virtual int PersonId { get; set; }
        [ExplicitKey]
        public virtual int TicketId { get; set; }
    }
}
