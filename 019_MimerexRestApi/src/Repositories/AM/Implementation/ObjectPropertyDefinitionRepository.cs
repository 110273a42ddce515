/*
 * Reads property-kind definitions from tblKind as filtered, paged lists and builds value
 * suggestions for one kind. GetByParamsAsync gets its SQL from BuildQuery, and Dapper splits each
 * row at the Total column into a definition and an optional count. SuggestValues joins SQL
 * fragments, some from GetCustomPropertyValuesSQL, into one UNION query, using the injected kind
 * repository to resolve the value kind and the department kind id. Both methods run in a scope
 * from the shared database context, using its connection and transaction.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Implementation;
using Dapper;

namespace Mimerex.RestApi.Repositories.AM.Implementation
{
    public class ObjectPropertyDefinitionRepository : BaseRepository, IObjectPropertyDefinitionRepository
    {
        /// <summary>
        /// Used while suggestions are built, to load the linked value kind and to read the
        /// department kind setting.
        /// </summary>
        private readonly IObjectPropertyKindRepository objectPropertyKindRepository;

        public ObjectPropertyDefinitionRepository(IDbContext dbContext,
                                                  IObjectPropertyKindRepository objectPropertyKindRepository)
                                                : base(dbContext)
        {
            this.objectPropertyKindRepository = objectPropertyKindRepository;
        }

        public async Task<IEnumerable<QueryResult<ObjectPropertyDefinition>>> GetByParamsAsync(IQueryParams prms,
                                                                                               CancellationToken cancellationToken)
        {
            var query = BuildQuery(prms);

            // With no filter, an empty parameter set is sent; BuildQuery then emits 1=1, so every
            // row matches.
            var @params = prms.SqlFilter?.Params ?? new Dictionary<string,object>();

            using var scope = dbContext.GetScope();

            // Columns before Total map to the definition and Total to the nullable int, which
            // MapResults combines per row, so Total must stay the last selected column.
            var result = await scope.Connection.QueryAsync<ObjectPropertyDefinition, int?, QueryResult<ObjectPropertyDefinition>>(
                new CommandDefinition(query, @params, scope.Transaction, cancellationToken: cancellationToken),
                MapResults<ObjectPropertyDefinition>,
                splitOn: "Total"
            );

            return result;
        }

        public async Task<IEnumerable<ObjectPropertySuggestion>> SuggestValues(tblKind propertyDefinition,
                                                                               string query,
                                                                               int? classId,
                                                                               CancellationToken cancellationToken)
        {
            if (propertyDefinition == null)
            {
                throw new ArgumentNullException(nameof(propertyDefinition), "Property definition cannot be null");
            }

            // ITemplateKind closes the parenthesis opened after WHERE in the main query. Each
            // fragment defaults to a blank or that bare parenthesis, so the SQL stays valid when a
            // branch is skipped.
            string ITemplateKind = ")";
            string IKindValue = " ", IKindValuse = " ", IClassValues = " ";
            var classIds = new List<int>(); 

            // A null classId adds no custom-column values for this property. A classId of 0 adds
            // them for all classes, because classIds stays empty and the fragment omits the class
            // filter. Any other id limits them to that class.
            if (classId != null)
            {
                if(classId != 0)
                    classIds = new List<int> { classId.Value };

                if (classId != null && propertyDefinition.ColumnName != null)
                {
                    IClassValues = GetCustomPropertyValuesSQL(propertyDefinition.ColumnName, propertyDefinition.bolGlobalScope, classId);
                }
            }

            if (propertyDefinition.lintValueKindId != null)
            {
                // The linked value kind's stored values are included too, and its custom column is
                // read unless that kind is selection-only.
                ITemplateKind = " OR lintKindId=@valueKindId)";
                var templateKind = objectPropertyKindRepository.GetByKindId(propertyDefinition.lintValueKindId.Value);

                if (!templateKind.bSelectOnly && templateKind.ColumnName != null)
                {
                    IKindValuse = GetCustomPropertyValuesSQL(templateKind.ColumnName, templateKind.bolGlobalScope, classId);
                }
            }

            string IQueryString = " ";
            if (!string.IsNullOrEmpty(query))
            {
                // The match ignores case and accents, so a sample of "e" also matches "É".
                IQueryString = " WHERE @sample is NULL OR value like '%' + @sample + '%' COLLATE Latin1_General_CI_AI";
            }

            int iKindDepartmentId = objectPropertyKindRepository.GetKindIdSettingByName("DepartmentKind");
            // For the department kind, department names from both license history tables are added
            // with id 0.
            if (propertyDefinition.intKindId == iKindDepartmentId)
            {
                IKindValue = $"UNION \r\n\t\t\t\t            SELECT 0 AS id, txtDepartment AS value FROM tblLicHist WHERE NOT(txtDepartment IS NULL) \r\n\t\t\t\t            UNION \r\n\t\t\t\t            SELECT 0 AS id, txtDepartment AS value FROM tblLicHistItem WHERE NOT(txtDepartment IS NULL) ";
            }

            // All branches are merged and grouped by text. MAX(id) lets an id above 0 from
            // tblKindValue win over the 0 the other branches carry for the same text. At most 100
            // values return, in alphabetical order.
            string SqlPropetyValues = $@"
                    SELECT TOP (100) 
                        MAX(id) id,                            
                        value
                    FROM (
                        SELECT
                            KindValueBehaviorId AS id, 
                            ISNULL(txtValue,'') AS value
                        FROM tblKindValue 
                        WHERE (lintKindId=@kindId  
	                        {ITemplateKind}
                        AND txtValue IS NOT NULL
                        AND LTRIM(RTRIM(txtValue)) <> ''
                        {IKindValue} 
                           
                        {IKindValuse}

                       {IClassValues}
                    ) AS vals
                    {IQueryString}
                    GROUP BY value
                    ORDER BY value";

            using var scope = dbContext.GetScope();

            // Dapper expands classIds into the IN list, and sample is bound even when no text
            // filter was added.
            var values = await scope.Connection.QueryAsync<ObjectPropertySuggestion>(
                new CommandDefinition(SqlPropetyValues, new
                {
                    kindId = propertyDefinition.intKindId,
                    valueKindId = propertyDefinition.lintValueKindId,
                    classIds = classIds,
                    sample = query
                }, transaction: scope.Transaction, cancellationToken: cancellationToken));

            return values;
        }

        private string BuildQuery(IQueryParams prms)
        {
            // hasValueList is 1 when a value kind is linked or tblKindValue has rows for the kind.
            // COUNT(*) OVER () runs before OFFSET/FETCH, so Total is the full filtered count. With
            // Skip 20 and Top 10 the query ends OFFSET 20 ROWS FETCH NEXT 11 ROWS, one row more
            // than Top.
            var sql = $@"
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
            return sql;
        }


        public string GetCustomPropertyValuesSQL(string columnName, bool globalScope, int? classId)
        {
            // Doubling each closing bracket keeps the name a single bracketed identifier, so a]b
            // becomes [a]]b].
            columnName = columnName?.Replace("]", "]]");
            // Only active nodes contribute. Without global scope, rows are filtered by @classIds
            // when classId is neither null nor 0; with global scope they are never filtered by
            // class. The leading UNION means the result only works appended to another SELECT.
            return $@" UNION
                            SELECT
                                0 AS id,
                                ISNULL(nc.[{columnName}],'') value
                            FROM NodeCust nc
	                            INNER JOIN tblNode n ON nc.NodeId=n.intNodeId
                            WHERE n.IsActive = 1
                              {(globalScope ? "" : classId != null && classId != 0 ? "AND n.lintClassId in @classIds" : "")}
                                AND nc.[{columnName}] IS NOT NULL   
                                AND LTRIM(RTRIM(nc.[{columnName}])) <> ''      
                            ";
        }
    }
}
