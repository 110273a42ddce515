/*
 * Reports whether tblDetect holds any row with DetectSourceMethod 9 created within the last 90
 * days.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository;

internal class IntuneRepository : RepositoryBase, IIntuneRepository
{
	public IntuneRepository(IDbContext dbContext)
		: base(dbContext)
	{ }

	public bool HasIntuneSwScanInLast90Days()
	{
		Log.Trace("");
		using var scope = dbContext.GetScope();

		// The query returns 1 when a row matches and no row otherwise; ExecuteScalar<bool> turns
		// no row into false. The command is sent without scope.Transaction.
		return scope.Connection.ExecuteScalar<bool>(@"
select top 1 1 
from tblDetect 
where DetectSourceMethod = 9
    and dteCreated is not null
    and datediff(day, dteCreated, getutcdate()) <= 90 
");
	}
}
