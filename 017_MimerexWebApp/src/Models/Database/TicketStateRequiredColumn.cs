/*
 * Maps rows of dbo.TicketStateRequiredColumn for Dapper.Contrib, linking a ticket state to a
 * column, with id as the database-generated key.
 */
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.TicketStateRequiredColumn")]
    public class TicketStateRequiredColumn
    {
        public virtual int ColumnId { get; set; }
        [Dapper.Contrib.Extensions.Key]
        public virtual int id { get; set; }
        public virtual int TicketStateId { get; set; }
    }
}
