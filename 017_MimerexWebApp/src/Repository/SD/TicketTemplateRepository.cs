/*
 * Reads ticket templates: one by key, a list filtered by name and section, and one template joined
 * with its column defaults pivoted into fields. It also lists tColumn names for a table and gets
 * the related-ticket rules of several templates. Each method runs on a ConnectionScope's
 * connection and transaction.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using Dapper;

namespace Mimerex.WebApp.Repository.SD
{
    public class TicketTemplateRepository : ITicketTemplateRepository
    {
        public TicketTemplate GetById(int ticketTemplateId)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Dapper.Contrib looks the row up by TicketTemplate's key property and returns null
            // when it is missing.
            return scope.Connection.Get<TicketTemplate>(ticketTemplateId, transaction: scope.Transaction);
        }

        public IEnumerable<string> GetColumnNamesForTable(string tableName)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // DISTINCT returns each column name of the table once.
            var result = scope.Connection.Query<string>(@"
			        SELECT DISTINCT sColumn FROM tColumn tc WHERE sTable = @tableName", param: new { tableName }, transaction: scope.Transaction);
            return result;
        }

        public dynamic GetTicketTemplateColumns(int ticketTemplateId, string columnNames)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // columnNames is placed into the SQL text as-is, so it must be a PIVOT column list
            // such as [ColA],[ColB]. Each listed column becomes a field holding the template's max
            // DefaultValue for it, or null. SolverWithRightsId keeps SolverId only if that person
            // is not hidden, disabled or removed and is a solver or operator of the template's
            // section. Otherwise it is null.
            string sqlExpression =
                $@"select tt.*, thds.sHdSection, val.*, ttcv.DefaultValueHtml, ttcv.DefaultValue,
                    (case when (
		                select iPersonId 
		                from tPerson 
		                where iPersonId = tt.SolverId 
		                and bHidden <> 1 
		                and bPersonAccountDisabled <> 1 
		                and dPersonRemoved is null 
		                and (
			                EXISTS(SELECT 1 FROM HdSectionSolver WHERE PersonId = iPersonId AND HdSectionId = tt.HdSectionId)
			                or EXISTS(SELECT 1 FROM HdSectionOperator WHERE PersonId = iPersonId AND HdSectionId = tt.HdSectionId)
		                )
	                ) = tt.SolverId 
		            then tt.SolverId 
		            else null end) SolverWithRightsId
				from TicketTemplate tt 
					LEFT JOIN tHdSection thds ON tt.HdSectionId = thds.iHdSectionId 
					left join ( 
					    select ttcv.TicketTemplateId,ttcv.DefaultValue,c.sColumn 
						from TicketTemplateColumnValue ttcv 
						join tColumn c on c.iColumnId=ttcv.ColumnId 
					) piv pivot ( 
						max(DefaultValue) 
						for sColumn in ({columnNames}) 
					) val on val.TicketTemplateId=tt.id 
Left join TicketTemplateColumnValue ttcv on ttcv.TicketTemplateId = tt.id and ColumnId = (SELECT TOP 1 iColumnId FROM tColumn WHERE sColumn = 'mHdTicketNotice')
				where tt.id = @ticketTemplateId ";

            // The untyped call returns a dynamic row with one member per result column, or null
            // when no template has this id.
            return scope.Connection.QueryFirstOrDefault(sqlExpression, new { ticketTemplateId }, scope.Transaction);
        }

        public IEnumerable<TicketTemplate> FindTemplates(string searchQuery, int? sectionId = null)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // A null searchQuery or sectionId turns that filter off. The name test is a substring
            // match that ignores case and accents through the collation.
            string sqlExpression = @"select * from TicketTemplate 
                      where RemovedByPersonId is NULL 
                          AND (@searchQuery IS NULL OR Name LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI) AND (@sectionId IS NULL OR @sectionId = HdSectionId)
                      order by Name asc";

            return scope.Connection.Query<TicketTemplate>(
                sqlExpression,
                new { searchQuery, sectionId },
                scope.Transaction);
        }

        public IEnumerable<RelatedTicketRule> GetAllRelatedTicketRulesForTemplates(List<int> idList)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Dapper expands idList into an IN list. The join drops rules whose template has a
            // RemovedDate.
            return scope.Connection.Query<RelatedTicketRule>(@"
                    select rtr.* from RelatedTicketRule rtr
                    join TicketTemplate tt on tt.id = rtr.TicketTemplateId and tt.RemovedDate is null
                    where rtr.TicketTemplateId in @idList"
             , new { idList }, scope.Transaction);
        }
    }
}
