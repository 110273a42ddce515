/*
 * Dapper.Contrib entity for dbo.TicketAlertSeverity rows: a database-generated id and the
 * severity's text.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketAlertSeverity")]
    public class TicketAlertSeverity
    {
        [Key]
        public virtual int id { get; set; }
        public virtual string _TicketAlertSeverity { get; set; }
    }
}
