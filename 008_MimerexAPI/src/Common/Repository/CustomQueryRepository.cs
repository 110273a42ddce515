/*
 * Runs a caller-supplied SQL text without parameters on the context scope's connection and
 * transaction and returns the rows as dynamic objects.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Exceptions;
using Mimerex.Context.DB;
using Dapper;
using FastMember;

namespace Mimerex.API.Common.Repository;

internal class CustomQueryRepository : RepositoryBase, ICustomQueryRepository
{
	public CustomQueryRepository(IDbContext dbContext) : base(dbContext)
	{
	}

	public IEnumerable<dynamic> Query(string query)
	{
		Log.Trace("{Query}", query);
		using (var scope = dbContext.GetScope())
		{
			return scope.Connection.Query(query, null, scope.Transaction);
		}
	}
}
