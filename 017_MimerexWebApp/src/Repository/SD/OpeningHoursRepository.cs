/*
 * Reads opening-hours rows and refreshes their cache through the connection and transaction that
 * ConnectionScope.Get returns, so each call runs inside whatever transaction that scope carries
 * and disposes the scope when done.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Repository.SD
{
	public class OpeningHoursRepository : IOpeningHoursRepository
	{

		public void UpdateCache(int openingHoursId)
		{
			using ScopeInfo scope = ConnectionScope.Get();
			// Query is used only to execute the stored procedure here; any rows it returns are
			// discarded.
			scope.Connection.Query(
				"spOpeningHoursCache_Update",
				new
				{
					openingHoursId
				},
				scope.Transaction,
				commandType: CommandType.StoredProcedure);
		}

		public tOpeningHours GetById(int openingHoursId)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
				return scope.Connection.Get<tOpeningHours>(openingHoursId, scope.Transaction);
		}

		public IEnumerable<tOpeningHours> FindOpeningHours(string searchQuery)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
				return scope.Connection.Query<tOpeningHours>(@"select * from tOpeningHours 
                      where (@searchQuery IS NULL OR sOpeningHours LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI) 
                      order by sOpeningHours asc",
					new
					{
						searchQuery
					},
					scope.Transaction);
		}

	}
}
