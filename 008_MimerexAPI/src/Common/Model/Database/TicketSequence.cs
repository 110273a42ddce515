/*
 * Dapper.Contrib entity for dbo.TicketSequence with one column, NextTicketId, and no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketSequence")]
    public class TicketSequence
    {
        public virtual int NextTicketId { get; set; }
    }
}
