/*
 * Reads tColumn metadata for custom fields and checks the SQL Server catalog for column usage in
 * views. Each method opens its own ConnectionScope, runs one Dapper query with the scope's
 * transaction, and disposes the scope when it returns, which is why list results are buffered.
 * Both search methods use the same filter. Removed rows are skipped. A null searchQuery returns
 * all candidates; otherwise sTitle must contain the text under a case- and accent-insensitive
 * collation. Results are sorted by sTitle.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using System.Collections.Generic;
using Dapper.Contrib.Extensions;
namespace Mimerex.WebApp.Repository.Common
{
    public class CustomItemRepository : ICustomItemRepository
    {
        /// <summary>
        /// Finds views in the Query schema whose definition text contains referencingTable as a
        /// substring, then counts the sys.columns rows of those views that are named columnName. A
        /// count above zero is cast to bit so Dapper maps it to bool. The match is plain text, so
        /// referencingTable 'tHdTicket' also hits a view that mentions only tHdTicketCust. No
        /// matching view or column yields false.
        /// </summary>
        public bool ExistsColumnInAnyQueryView(string referencingTable, string columnName)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;

            return connection.QuerySingle<bool>(@"
                    SELECT cast(case when COUNT(1) > 0 then 1 else 0 end as bit) [Exists] 
                    FROM sys.columns
                    WHERE object_id in (
		                    select ObjectId from (
			                    SELECT o.name as [ViewName],
				                    OBJECT_ID(s.name + '.' + o.name) ObjectId,
				                    OBJECT_DEFINITION(OBJECT_ID(s.name + '.' + o.name)) as [Definition]
			                    FROM sys.objects o
			                    join sys.schemas s on o.schema_id = s.schema_id
			                    WHERE o.type_desc = 'View' and s.name = 'Query'
		                    ) def
		                    where [Definition] like '%' + @referencingTable + '%'
	                    )
	                    and [name] = @columnName", new { referencingTable, columnName }, scope.Transaction);
        }


        /// <summary>
        /// Dapper.Contrib Get looks the row up by its key property and returns null when no tColumn
        /// row has that id.
        /// </summary>
        public tColumn GetById(int columnId)
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            var item = connection.Get<tColumn>(columnId, scope.Transaction);
            return item;
        }

        /// <summary>
        /// find columns in tColumn for Process
        /// </summary>
        public IEnumerable<tColumn> FindColumnsForProcess(string searchQuery, int processId)
        {
            // When asset management is activated, 'Objects' is appended as one more allowed
            // tHdTicket column name. Otherwise the list ends at InternalTarget. The appended text
            // is a fixed literal, not caller input.
            string objects = ActivationHelper.IsAmActivated ? ", 'Objects'" : "";

            using var scope = ConnectionScope.Get();
            var connection = scope.Connection ;
            // Candidates are the listed tHdTicket columns plus every tHdTicketCust column, minus
            // those already linked to the process in TicketTypeColumn. Example: searchQuery 'prio'
            // matches a column titled 'Priorité' under the CI_AI collation, unless that column is
            // already linked to processId.
            var query = "\r\n                    select *\r\n" +
                        "                    from tColumn \r\n" +
                        "                    where ((sTable='tHdTicket' and sColumn in ('sHdTicketDeviceCode', 'sHdTicketGroup', 'iHdTicketSolverOrder', 'Impact', 'Urgency', 'Priority', 'RelatedAccountId', 'InternalTarget'" + objects + ")) or sTable='tHdTicketCust') \r\n" +
                        "                        and iColumnId not in (select ColumnId from TicketTypeColumn where TicketTypeId = @processId) \r\n" +
                        "                        and Removed is null \r\n" +
                        "                        and (@searchQuery IS NULL OR sTitle LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI)\r\n" +
                        "                    order by sTitle asc";
            return connection.Query<tColumn>(query,
                                                new
                                                {
                                                    searchQuery,
                                                    processId
                                                },
                                                scope.Transaction, buffered: true);
        }

        /// <summary>
        /// find columns in tColumn of table NodeRelationCust
        /// </summary>
        public IEnumerable<tColumn> SuggestFieldsForObjectRelation(string searchQuery)
        {
            // Uses the same search filter as FindColumnsForProcess, limited to the
            // NodeRelationCust table and with no exclusion list.
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;
            return connection.Query<tColumn>(@"
                    select *
                    from tColumn 
                    where sTable='NodeRelationCust'  
                        and Removed is null 
                        and (@searchQuery IS NULL OR sTitle LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI)
                    order by sTitle asc",
                                                new
                                                {
                                                    searchQuery
                                                },
                                                scope.Transaction, buffered: true);
        }
    }
}
