/*
 * Maps rows of dbo.TicketTypeBehavior for Dapper.Contrib, where the caller supplies id because it
 * is an explicit key.
 */
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTypeBehavior")]
    public class TicketTypeBehavior
	{
		[ExplicitKey]
		public virtual int id { get; set; }

		public virtual string _TicketTypeBehavior { get; set; }
	}
}
