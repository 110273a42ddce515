/*
 * Lists property kind definitions from tblKind page by page and builds value suggestions for a
 * single property. GetByParamsAsync turns the query parameters into SQL with BuildQuery, runs it,
 * and maps each row into a definition plus its Total column. SuggestValues uses a separate name
 * search over nodes for user-typed properties. For other properties it assembles SQL fragments,
 * using GetCustomPropertyValuesSQL and the injected kind repository, into one grouped query. Each
 * query opens its own scope from the injected context and runs in that scope's transaction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Mimerex.RestApi.Repositories.Common;
using ObjectPropertyDataType = Mimerex.API.Common.Model.Database.KindDataType.KindDataTypeIdEnum;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.Common;
using System.Security.Claims;
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Repositories.AM
{
    public class ObjectPropertyDefinitionRepository : BaseRepository, IObjectPropertyDefinitionRepository
    {
        /// <summary>
        /// Used by SuggestValues to load the linked value kind and to read the kind id stored under
        /// the "DepartmentKind" setting.
        /// </summary>
        private readonly IObjectPropertyKindRepository objectPropertyKindRepository;

        public ObjectPropertyDefinitionRepository(IDbContext dbContext, IObjectPropertyKindRepository objectPropertyKindRepository) : base(dbContext)
        {
            this.objectPropertyKindRepository = objectPropertyKindRepository;
        }
        
        /// <summary>
        /// Dapper splits each row at the Total column: the columns before it fill the definition
        /// and Total fills the int?, which MapResults combines. Total is NULL unless prms.Count is
        /// set. Because Top + 1 rows are fetched, the result can hold one row past the requested
        /// page size.
        /// </summary>
        public async Task<IEnumerable<QueryResult<ObjectPropertyDefinition>>> GetByParamsAsync(
            IQueryParams prms,
            System.Threading.CancellationToken cancellationToken)
        {
            var sql = BuildQuery(prms);

            using var scope = dbContext.GetScope();

            // With no filter, an empty parameter set matches the "1=1" condition that BuildQuery
            // falls back to.
            var filterParams = prms.SqlFilter?.Params ?? new Dictionary<string, object>();
            
            var result = await scope.Connection.QueryAsync<ObjectPropertyDefinition, int?, QueryResult<ObjectPropertyDefinition>>
            (
                new CommandDefinition(sql, (IDictionary<string, object>)filterParams, scope.Transaction, cancellationToken: cancellationToken),
                map: MapResults<ObjectPropertyDefinition>,
                splitOn: "Total"
            );

            return result;
        }

        public async Task<IEnumerable<ObjectPropertySuggestion>> SuggestValues(tblKind propertyDefinition,string query, int? classId, System.Threading.CancellationToken cancellationToken)
        {
            // The blank defaults let the unused fragments drop out of the interpolated SQL. The
            // ")" closes the WHERE group that opens on the tblKindValue branch.
            List<int> currentClassIds = new();
            string nonGlobalScopeClauseCustom = " ";
            string nonGlobalScopeClauseValueKind = " ";
            string bracket = ")";

            if (propertyDefinition is null)
            {
                throw new ArgumentNullException(nameof(propertyDefinition), "Property definition cannot be null");
            }
            
            if (propertyDefinition.KindDataTypeId==(int)ObjectPropertyDataType.User)
            {
                return await SuggestUserValuesAsync(query, cancellationToken);
            }
            
            // A classId of 0 is treated like no class, so currentClassIds stays empty and the "in
            // @classIds" filter is never emitted for it.
            if (classId is not null and not 0)
            {
                currentClassIds = new List<int> { classId.Value };
            }


            // A classId of 0 still passes this check. In that case GetCustomPropertyValuesSQL
            // leaves out the class filter, so values from every active node are included.
            if (classId != null && propertyDefinition.ColumnName is not null)
            {
                nonGlobalScopeClauseCustom = GetCustomPropertyValuesSQL(propertyDefinition.ColumnName, propertyDefinition.bolGlobalScope, classId);
            }
            if (propertyDefinition.lintValueKindId != null)
            {
                // Widens the list branch to "lintKindId=@kindId OR lintKindId=@valueKindId)", so
                // list values of both kinds are suggested.
                bracket = " OR lintKindId=@valueKindId)";
                var valueKind = objectPropertyKindRepository.GetByKindId((int)propertyDefinition.lintValueKindId);
                // Values entered on records for the linked kind are added only when that kind is
                // not select-only and has a column.
                if (!valueKind.bSelectOnly && valueKind.ColumnName is not null)
                {
                    nonGlobalScopeClauseValueKind = GetCustomPropertyValuesSQL(valueKind.ColumnName, valueKind.bolGlobalScope, classId);
                }
            }

            // Filter
            string filterClause = " ";
            // When the query is null or empty, no WHERE is added and @sample goes unused.
            if (!string.IsNullOrEmpty(query))
            {
                filterClause = " WHERE @sample is NULL OR value like '%' + @sample + '%' COLLATE Latin1_General_CI_AI"; // Latin1_General_CI_AI for insensitive search
            }

            // Include UNION from LicHist + LicHistItem about department only for Department kind
            string unionHistorySql = " ";
            var kindIdDepartment = objectPropertyKindRepository.GetKindIdSettingByName("DepartmentKind");
            // Only the department kind also draws on tblLicHist and tblLicHistItem. These rows get
            // id 0, like the custom column rows.
            if (propertyDefinition.intKindId == kindIdDepartment)
            {
                unionHistorySql = @"UNION 
				            SELECT 0 AS id, txtDepartment AS value FROM tblLicHist WHERE NOT(txtDepartment IS NULL) 
				            UNION 
				            SELECT 0 AS id, txtDepartment AS value FROM tblLicHistItem WHERE NOT(txtDepartment IS NULL) ";
            }

            // UNION removes exact duplicate pairs first. GROUP BY value with MAX(id) then merges
            // the same text from different sources. For example, "Sales" found in the list with id
            // 12 and in a custom column with id 0 comes back once with id 12. TOP (100) applies
            // after sorting by value.
            var sql = $@"
                    SELECT TOP (100) 
                        MAX(id) id,                            
                        value
                    FROM (
                        SELECT
                            KindValueBehaviorId AS id, 
                            ISNULL(txtValue,'') AS value
                        FROM tblKindValue 
                        WHERE (lintKindId=@kindId  
	                        {bracket}
                        AND txtValue IS NOT NULL
                        AND LTRIM(RTRIM(txtValue)) <> ''
                        {unionHistorySql} 
                           
                        {nonGlobalScopeClauseValueKind}

                       {nonGlobalScopeClauseCustom}
                    ) AS vals
                    {filterClause}
                    GROUP BY value
                    ORDER BY value";
            using var scope = dbContext.GetScope();
            // Dapper expands the classIds list into the IN clause that GetCustomPropertyValuesSQL
            // may emit. valueKindId is sent even when it is null and unused.
            var result = await scope.Connection.QueryAsync<ObjectPropertySuggestion>
            (
            new CommandDefinition(sql, new { kindId = propertyDefinition.intKindId, valueKindId = propertyDefinition.lintValueKindId, classIds = currentClassIds, sample = query }, scope.Transaction, cancellationToken: cancellationToken)
            );

            return result;
        }

        /// <summary>
        /// Searches active tblNode rows whose lintClassId is 7 by name, without regard to case or
        /// accents. A null or empty query returns the first 50 names in alphabetical order.
        /// </summary>
        private async Task<IEnumerable<ObjectPropertySuggestion>> SuggestUserValuesAsync(string query, System.Threading.CancellationToken cancellationToken)
        {

            var sql = """
                SELECT TOP (50)
                    intNodeId AS id,
                    txtName AS value
                FROM tblNode
                WHERE lintClassId = 7 AND IsActive = 1
                    AND (txtName LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
                ORDER BY txtName
                """;
            using var scope = dbContext.GetScope();
            var result = await scope.Connection.QueryAsync<ObjectPropertySuggestion>
            (
            new CommandDefinition(sql, new { sample = query }, scope.Transaction, cancellationToken: cancellationToken)
            );

            return result;
        }

        /// <summary>
        /// hasValueList is 1 when the kind links a value kind or has at least one tblKindValue row.
        /// The filter text, order, skip and top are inlined, and the filter's values are bound from
        /// SqlFilter.Params.
        /// </summary>
        private string BuildQuery(IQueryParams prms)
        {
            return
            @$"
                WITH Filtered AS (
                    SELECT
                        tk.intKindId AS id,
                        tk.txtName AS name,
                        tk.bSelectOnly AS isSelectionOnly,
                        tk.lintValueKindId AS valueKindId,
                        tk.intKindCode AS code,
                        tk.bolGlobalScope AS hasGlobalScope,
                        tk.ColumnName AS columnName,
                        CASE 
                            WHEN tk.lintValueKindId IS NOT NULL THEN 1
                            WHEN EXISTS (
                                SELECT 1 
                                FROM tblKindValue tkv 
                                WHERE tkv.lintKindId = tk.intKindId
                            ) THEN 1
                            ELSE 0
                        END AS hasValueList
                    FROM tblKind tk
                )
                SELECT
                    id,
                    name,
                    isSelectionOnly,
                    hasValueList,
                    valueKindId,
                    code,
                    hasGlobalScope,
                    columnName,
                    {(prms.Count ? "COUNT(*) OVER ()" : "NULL")} AS Total
                FROM Filtered
                WHERE {prms.SqlFilter?.Sql ?? "1=1"}
                ORDER BY {prms.OrderBy}
                OFFSET {prms.Skip} ROWS FETCH NEXT {prms.Top + 1} ROWS ONLY;
            ";
        }

        public string GetCustomPropertyValuesSQL(string columnName, bool globalScope, int? classId)
        {
            return @$" UNION
                            SELECT
                                0 AS id,
                                ISNULL(nc.[{columnName}],'') value
                            FROM NodeCust nc
	                            INNER JOIN tblNode n ON nc.NodeId=n.intNodeId
                            WHERE n.IsActive = 1
                              {(globalScope ? "" : classId is not null and not 0 ? "AND n.lintClassId in @classIds" : "")}
                                AND nc.[{columnName}] IS NOT NULL   
                                AND LTRIM(RTRIM(nc.[{columnName}])) <> ''      
                            ";
        }
   }
}
