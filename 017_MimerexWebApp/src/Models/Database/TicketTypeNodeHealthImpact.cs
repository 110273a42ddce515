using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.TicketTypeNodeHealthImpact")]
    public class TicketTypeNodeHealthImpact
	{
		/// <summary>
		/// ExplicitKey: the id is written as given and is not generated.
		/// </summary>
		[ExplicitKey]
		public virtual int id { get; set; }

		public virtual string Name { get; set; }
	}
}
