/*
 * Maps named rows of dbo.TicketTypeNodeHealthImpact; id is an explicit key, so the caller supplies
 * it.
 */
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTypeNodeHealthImpact")]
    public class TicketTypeNodeHealthImpact
	{
		[ExplicitKey]
		public virtual int id { get; set; }

		public virtual string Name { get; set; }
	}
}
