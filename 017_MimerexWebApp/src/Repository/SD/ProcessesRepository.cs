/*
 * Maps HD section IDs to their distinct ticket types using the scope's connection and transaction.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD
{
	public class ProcessesRepository : IProcessesRepository
	{
		/// <summary>Returns distinct TicketTypeId values for the given HD section IDs</summary>
		public IEnumerable<int> GetBySectionIds(IEnumerable<int> sectionIds)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// Dapper expands @sectionIds into one parameter per ID; sections 1 and 2, both of
				// type 5, yield a single 5.
				const string sql = "select distinct TicketTypeId from tHdSection where iHdSectionId in @sectionIds";
				return scope.Connection.Query<int>(sql, new { sectionIds }, scope.Transaction);
			}
		}
	}
}
