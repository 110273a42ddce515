/*
 * Maps dbo.TicketTypeLoc rows, holding a ticket type's name and description for one locale;
 * LocaleId and TicketTypeId are both explicit keys the caller must set.
 */
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTypeLoc")]
    public class TicketTypeLoc
	{
		[ExplicitKey]
		public virtual int LocaleId { get; set; }

		public virtual string TicketType { get; set; }

		public virtual string TicketTypeDesc { get; set; }

		[ExplicitKey]
		public virtual int TicketTypeId { get; set; }
	}
}
