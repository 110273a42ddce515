/*
 * Dapper.Contrib entity for dbo.TicketAlertTypeLoc rows, an alert type's two message templates per
 * locale, keyed by LocaleId and TicketAlertTypeId together.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketAlertTypeLoc")]
    public class TicketAlertTypeLoc
    {
        [ExplicitKey]
        public virtual int LocaleId { get; set; }
        public virtual string MsgTemplateNoParams { get; set; }
        public virtual string MsgTemplateParam1 { get; set; }
        /// <summary>
        /// Both key values are set by the caller.
        /// </summary>
        [ExplicitKey]
        public virtual int TicketAlertTypeId { get; set; }
    }
}
