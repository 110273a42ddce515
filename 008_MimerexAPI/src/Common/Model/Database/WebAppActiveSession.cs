/*
 * Maps rows of dbo.WebAppActiveSession through Dapper.Contrib, with the key id, the person, a
 * ticket GUID, the client address and an expiry time.
 */
using System;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.WebAppActiveSession")]
    public class WebAppActiveSession
    {
        public virtual string ClientAddress { get; set; }
        public virtual DateTime ExpireDate { get; set; }
        [Key]
        public virtual int id { get; set; }
        public virtual int PersonId { get; set; }
        public virtual Guid TicketGUID { get; set; }
    }
}
