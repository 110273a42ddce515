/*
 * Maps dbo.TicketTagTypeLoc, one name per tag type and locale, keyed by both ids, which the caller
 * must set.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTagTypeLoc")]
    public class TicketTagTypeLoc
    {
        [ExplicitKey]
        public virtual int LocaleId { get; set; }
        public virtual string Name { get; set; }
        [ExplicitKey]
        public virtual int TicketTagTypeId { get; set; }
    }
}
