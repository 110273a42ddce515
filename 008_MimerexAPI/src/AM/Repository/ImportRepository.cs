/*
 * Keeps the status row of an import job in the Import table. Create inserts the row and returns
 * its id. The Set methods then update single columns or groups of columns by that id, each as one
 * statement in its own scope. An update against an id with no row affects nothing and raises no
 * error.
 */
using Dapper;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository;

internal class ImportRepository : RepositoryBase, IImportRepository
{
	public ImportRepository(IDbContext dbContext)
		: base(dbContext)
	{
	}

	/// <summary>
	/// The base Create returns a wider numeric key, which is cast to int here.
	/// </summary>
	public int Create(Common.Model.Database.Import model)
	{
		Log.Trace("");
		return (int)Create<Common.Model.Database.Import>(model);
	}

	public void SetFinished(int id, bool error)
	{
		Log.Trace("{Id} {Error}", id, error);
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(@"
update Import 
set ImportFinished = 1, Error = @error
where Id = @id",
			new { id, error }, scope.Transaction);
	}

	/// <summary>
	/// Marks validation as done and overwrites Error in the same statement, so a later call can
	/// clear an earlier error.
	/// </summary>
	public void SetCheckFinished(int id, bool error)
	{
		Log.Trace("{Id} {Error}", id, error);
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(@"
update Import 
set ValidationFinished = 1, Error = @error
where Id = @id",
			new { id, error }, scope.Transaction);
	}

	/// <summary>
	/// Overwrites all five columns on every call. A caller that passes only progress and printout
	/// resets both counts and CreatedObjectId to 0, because those are the parameter defaults.
	/// </summary>
	public void SetProgress(int id, int progress, string printout, int countCreated = 0, int countUpdated = 0, int createdObjectId = 0)
	{
		Log.Trace("{Id} {Progress} {CountCreated} {CountUpdated} {CreatedObjectId}", id, progress, countCreated, countUpdated, createdObjectId);
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(@"
update Import 
set Progress = @progress, Printout = @printout, UpdatedAmount = @countUpdated, CreatedAmount = @countCreated, CreatedObjectId = @createdObjectId
where Id = @id",
			new { id, progress, printout, countUpdated, countCreated, createdObjectId }, scope.Transaction);
	}

	/// <summary>
	/// Changes only Error and leaves both finished flags as they are.
	/// </summary>
	public void SetError(int id, bool error)
	{
		Log.Trace("{Id} {Error}", id, error);
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(@"
update Import 
set Error = @error
where Id = @id",
			new { id, error }, scope.Transaction);
	}

	public Common.Model.Database.Import Get(int id)
	{
		Log.Trace("{Id}", id);
		return Get<Common.Model.Database.Import>(id);
	}

	public void SetJobId(int id, long jobId)
	{
		Log.Trace("{Id} {JobId}", id, jobId);
		using var scope = dbContext.GetScope();
		scope.Connection.Execute(@"
update Import
set JobId = @jobId
where Id = @id
", new { id, jobId }, scope.Transaction);
	}
}
