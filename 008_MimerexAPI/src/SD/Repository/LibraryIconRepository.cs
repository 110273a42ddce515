/*
 * Reads and inserts LibraryIcon rows with Dapper; each method opens a scope from the database
 * context and runs its query on that scope's connection and transaction.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository;

internal class LibraryIconRepository : RepositoryBase, ILibraryIconRepository
{
	public LibraryIconRepository(IDbContext dbContext) : base(dbContext)
	{
	}

	#region Methods

	public LibraryIcon? GetById(int iconId)
	{
		Log.Trace("{IconId}", iconId);
		using var scope = dbContext.GetScope();
		return scope.Connection.Get<LibraryIcon>(iconId, scope.Transaction);
	}

	public int GetIdByName(string name)
	{
		Log.Trace("{Name}", name);
		using var scope = dbContext.GetScope();
		// When no icon has the given name, QueryFirstOrDefault yields default(int), so callers get
		// 0 rather than null.
		return scope.Connection.QueryFirstOrDefault<int>(
			"select top 1 Id from LibraryIcon where [Name] = @name",
			new { name },
			scope.Transaction);
	}

	public int Insert(LibraryIcon icon)
	{
		Log.Trace("{Icon}", icon);
		using var scope = dbContext.GetScope();
		// Dapper.Contrib's Insert returns the new row's key as a long, narrowed here to int.
		return (int)scope.Connection.Insert(icon, scope.Transaction);
	}

	#endregion
}
