/*
 * Maps dbo.TicketTemplateColumnValue for Dapper.Contrib: the default value of one column in one
 * ticket template, stored as plain text and as HTML.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTemplateColumnValue")]
    public class TicketTemplateColumnValue
    {
        public virtual int ColumnId { get; set; }
        public virtual string DefaultValue { get; set; }
        public virtual string DefaultValueHtml { get; set; }
        [Key]
        public virtual int id { get; set; }
        public virtual int TicketTemplateId { get; set; }
    }
}
