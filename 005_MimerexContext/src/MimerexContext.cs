/*
 * DbContextProvider must be assigned before GetConnectionScope, which opens a scope on the current
 * flow's context.
 */
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;

namespace Mimerex.Context
{
	public static class MimerexContext
	{
		public static IDbContextProvider DbContextProvider { get; set; }

		public static IConnectionScope GetConnectionScope()
		{
			return DbContextProvider.GetCurrentContext().GetScope();
		}
	}
}
