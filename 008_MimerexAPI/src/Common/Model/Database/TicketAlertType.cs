/*
 * Dapper.Contrib entity for dbo.TicketAlertType rows: an alert type's name and two message
 * templates.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketAlertType")]
    public class TicketAlertType
    {
        /// <summary>
        /// A caller-assigned key, because ExplicitKey means it is not generated by the database.
        /// </summary>
        [ExplicitKey]
        public virtual int id { get; set; }
        public virtual string MsgTemplateNoParams { get; set; }
        public virtual string MsgTemplateParam1 { get; set; }
        public virtual string Name { get; set; }
    }
}
