/*
 * Reports whether any license history row has AutoAssign set, querying through the connection and
 * transaction of a context-supplied scope.
 */
using Mimerex.Context;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Asset.Lib.Repository.Implementation
{
    class LicenseRepository : RepositoryBase, ILicenseRepository
    {
        public LicenseRepository(ILogger<LicenseRepository> logger) : base(logger) { }

		public bool AutoAssignLicenseExists() 
		{
			using (IConnectionScope scope = MimerexContext.GetConnectionScope())
			{
				// CASE over EXISTS always returns one 0 or 1 value, so an empty table yields
				// false.
				return scope.Connection.ExecuteScalar<bool>("select case when exists(select top 1 1 from tblLicHist where AutoAssign=1) then 1 else 0 end ", transaction: scope.Transaction);
			}
		}
	}
}
