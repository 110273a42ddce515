/*
 * Maps dbo.TicketTypeColumn rows, each linking one ticket type to one tColumn; Dapper.Contrib
 * treats id as database-generated.
 */
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTypeColumn")]
    public class TicketTypeColumn
	{
		public virtual int ColumnId { get; set; }

		[Key]
		public virtual int id { get; set; }

		public virtual int TicketTypeId { get; set; }
	}
}
