/*
 * Dapper.Contrib entity for dbo.TicketAlertSeverityLoc rows, a severity's text per locale, keyed
 * by LocaleId and TicketAlertSeverityId together.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketAlertSeverityLoc")]
    public class TicketAlertSeverityLoc
    {
        /// <summary>
        /// ExplicitKey means the caller supplies both key values on insert.
        /// </summary>
        [ExplicitKey]
        public virtual int LocaleId { get; set; }
        public virtual string TicketAlertSeverity { get; set; }
        [ExplicitKey]
        public virtual int TicketAlertSeverityId { get; set; }
    }
}
