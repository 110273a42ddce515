/*
 * Supplies the database context for the current flow and lets callers reset or replace it.
 */
using Mimerex.Context.DB;

namespace Mimerex.Context.Configuration
{
	public interface IDbContextProvider
	{
		IDbContext GetCurrentContext();

		void StartNewContextAfterFork();

		void SyncContext(IDbContext dbContext);
	}
}
