/*
 * Records that PersonId follows TicketId since SinceDate. SubscribedByPerson is an int id. There
 * is no key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.Subscriber")]
    public partial class Subscriber
    {
        public virtual int PersonId { get; set; }

        public virtual DateTime SinceDate { get; set; }

        public virtual int SubscribedByPerson { get; set; }

        public virtual int TicketId { get; set; }
    }
}
