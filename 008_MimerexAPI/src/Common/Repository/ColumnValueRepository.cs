using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Global;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Provides data access and retrieval methods for column values, including insertion, lookup by various criteria,
    /// hierarchical deletion, localization, reordering and bulk updates to column value paths.
    /// </summary>
    internal class ColumnValueRepository : RepositoryBase, IColumnValueRepository
    {
        public ColumnValueRepository(IDbContext dbContext) : base(dbContext) { }

        #region Get Values
        /// <summary>
        /// Matches both the value id and the locale id, so a value that has no row for that locale
        /// returns null.
        /// </summary>
        private const string __GetBy =
@"select * from vColumnValueLoc where iColumnValueId=@columnValueId and ColumnValueLocaleId = @columnValueLocaleId";

        /// <summary>
        /// Gets column value named by Id.
        /// </summary>
        /// <param name="columnValueId">Column value Id.</param>
        /// <param name="columnValueLocaleId">Column Value Locale Id.</param>
        public tColumnValue? Get(int columnValueId, int columnValueLocaleId)
        {
            Log.Trace("{ColumnValueId} {ColumnValueLocaleId}", columnValueId, columnValueLocaleId);

            using IConnectionScope scope = dbContext.GetScope();
            return scope.Connection?.Query<tColumnValue>(__GetBy,
                                                         new
                                                         {
                                                             columnValueId = columnValueId,
                                                             columnValueLocaleId = columnValueLocaleId
                                                         }, scope.Transaction, buffered: true).FirstOrDefault();
        }

        /// <summary>
        /// Gets column value named by Id.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        /// <param name="columnValueId">Column Value Id.</param>
        /// <param name="ticketId">Ticket Id for section condition, NULLable.</param>
        public tColumnValue GetById(int columnId, int columnValueId, int? ticketId = null)
        {
            Log.Trace("{ColumnId} {ColumnValueId} {TicketId}", columnId, columnValueId, ticketId);

            using IConnectionScope scope = dbContext.GetScope();
            // If ticketId is null or the ticket does not exist, the subquery yields NULL. Only
            // values with no section restriction then match.
            return scope.Connection.QueryFirstOrDefault<tColumnValue>(@"
                    SELECT TOP 1 *
                    FROM tColumnValue
                    WHERE liColumnId = @columnId AND iColumnValueId = @columnValueId
                        AND (liHdSectionId IS NULL OR liHdSectionId = (SELECT liHdTicketHdSectionId FROM tHdTicket WHERE iHdTicketId = @ticketId))",
                                                                      new { columnId, columnValueId, ticketId }, scope.Transaction);
        }

        /// <summary>
        /// Gets column value named by Text Value.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        /// <param name="textValue">Text Value.</param>
        /// <param name="ticketId">Ticket Id for section condition, NULLable.</param>
        public tColumnValue GetByTextValue(int columnId, string textValue, int? ticketId = null)
        {
            Log.Trace("{ColumnId} {TextValue} {TicketId}", columnId, textValue, ticketId);

            using IConnectionScope scope = dbContext.GetScope();
            // Uses the same section rule as GetById. Because TOP 1 has no ORDER BY, which
            // duplicate text is returned is not fixed.
            return scope.Connection.QueryFirstOrDefault<tColumnValue>(
                   @"
                    SELECT TOP 1 *
                    FROM tColumnValue
                    WHERE liColumnId = @columnId AND mColumnValue = @textValue
                        AND (liHdSectionId IS NULL OR liHdSectionId = (SELECT liHdTicketHdSectionId FROM tHdTicket WHERE iHdTicketId = @ticketId))",
                                                                      new { columnId, textValue, ticketId }, scope.Transaction);
        }

        /// <summary>
        /// Gets columns values.
        /// </summary>
        /// <param name="columnId"> Column Id.</param>
        public IEnumerable<tColumnValue> Get(int columnId)
        {
            Log.Trace("{ColumnId}", columnId);

            using IConnectionScope scope = dbContext.GetScope();
            return scope.Connection.Query<tColumnValue>(
                   @"
                    SELECT *
                    FROM tColumnValue
                    WHERE liColumnId = @Column
                    ORDER BY nOrder", new { Column = columnId }, scope.Transaction, buffered: true);
        }

        /// <summary>
        /// Gets Values in same level.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        /// <param name="parentValueId">Parent Value Id.</param>
        public IEnumerable<tColumnValue> GetValuesLevel(int columnId, int? parentValueId = null)
        {
            Log.Trace("{ColumnId} {ParentValueId}", columnId, parentValueId);

            using IConnectionScope scope = dbContext.GetScope();
            // A null parent selects the root values. Otherwise the comparison is on ParentValue,
            // which never matches NULL.
            return scope.Connection.Query<tColumnValue>(
                   @"
                    SELECT * FROM tColumnValue WHERE liColumnId = @columnId AND ((@parentValueId IS NULL AND ParentValue IS NULL) OR ParentValue = @parentValueId)",
                   new { columnId, parentValueId }, scope.Transaction, buffered: true);
        }
        #endregion

        #region Insert
        /// <summary>
        /// Inserts column value into database (tColumnValue).
        /// </summary>
        /// <param name="model">Inserted column value.</param>
        public int Insert(tColumnValue model)
        {
            Log.Trace("{Model}", model);

            using IConnectionScope scope = dbContext.GetScope();
            // Dapper.Contrib returns the generated key as a long, and the cast narrows it to int.
            return (int)scope.Connection.Insert(model, scope.Transaction);
        }
        #endregion

        #region Update
        /// <summary>
        /// Deletes column value from database.
        /// </summary>
        /// <param name="columnValueId">Column Value Id.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the delete operation before it completes.</param>
        public async Task DeleteAsync(int columnValueId, CancellationToken cancellationToken)
        {
            Log.Trace("{ColumnValueId}", columnValueId);
            using IConnectionScope scope = dbContext.GetScope();
            // The recursive CTE collects the value and all of its descendants, at any depth.
            // Children are removed together with their parent, so no rows are left orphaned. SQL
            // Server's default MAXRECURSION of 100 limits how deep the tree can be.
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                @"
                    ;WITH ValuesToDelete(id) AS 
                    (
                        SELECT iColumnValueId
                        FROM tColumnValue
                        WHERE iColumnValueId = @columnValueId

                        UNION ALL

                        SELECT c.iColumnValueId
                        FROM tColumnValue AS c 
                        INNER JOIN ValuesToDelete AS p ON p.id = c.ParentValue
                    )
                    DELETE FROM tColumnValue 
                    WHERE iColumnValueId IN (SELECT id FROM ValuesToDelete)",
                new { columnValueId },
                scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Updates column value order.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the update operation before it completes.</param>
        public async Task UpdateOrderAsync(int columnId, CancellationToken cancellationToken)
        {
            Log.Trace("{ColumnId}", columnId);
            using IConnectionScope scope = dbContext.GetScope();
            // Each value's nOrder is zero-padded to the longest nOrder in the column, then joined
            // to its parent's text with '.'. A sort on this text is therefore a depth-first tree
            // order. For example, with maxLen 2, root 3 becomes "03" and its child 12 becomes
            // "03.12", which sorts before root 10 ("10"). Values are then renumbered 1..n in that
            // order, with id breaking ties. Values not reachable from a root keep their old
            // nOrder. If the column has no values, @maxLen is NULL and nothing is updated.
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                @"
                    DECLARE @maxLen INT = (select MAX(LEN(nOrder)) from tColumnValue where liColumnId = @columnId) 
                    ;WITH ColumnValues(ColumnValueId, TextOrder) AS 
                    (
                        SELECT iColumnValueId, convert(nvarchar(255), replicate('0', @maxLen - LEN(nOrder)) + cast(nOrder as nvarchar))
                        FROM tColumnValue
                        WHERE ParentValue IS NULL AND liColumnId = @columnId

                        UNION ALL

                        SELECT c.iColumnValueId,
                            convert(nvarchar(255), p.TextOrder + '.' + replicate('0', @maxLen - LEN(c.nOrder)) + cast(c.nOrder as nvarchar))
                        FROM tColumnValue AS c 
                        INNER JOIN ColumnValues AS p ON p.ColumnValueId = c.ParentValue
                    )
                    update CV set nOrder = CTE.NewOrder
                    from tColumnValue CV
                    join (select ColumnValueId, ROW_NUMBER() OVER(ORDER BY TextOrder, ColumnValueId) NewOrder from ColumnValues) 
                        CTE on CTE.ColumnValueId = CV.iColumnValueId",
                new
                {
                    columnId
                },
                        scope.Transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Updates column values path.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        public void UpdateValuePaths(int columnId)
        {
            Log.Trace("{ColumnId}", columnId);
            using IConnectionScope scope = dbContext.GetScope();
            DynamicParameters param = new DynamicParameters();
            param.Add("@ColumnId", columnId, DbType.Int32);
            scope.Connection.Execute("spUpdateColumnValuePath", param, scope.Transaction, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Updates column values path.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the update operation before it completes.</param>
        public async Task UpdateValuePathsAsync(int columnId, CancellationToken cancellationToken)
        {
            Log.Trace("{ColumnId}", columnId);
            using IConnectionScope scope = dbContext.GetScope();
            DynamicParameters param = new DynamicParameters();
            param.Add("@ColumnId", columnId, DbType.Int32);
            await scope.Connection.ExecuteAsync(new CommandDefinition(
                            "spUpdateColumnValuePath",
                            param,
                            scope.Transaction,
                            commandType: CommandType.StoredProcedure,
                            flags: CommandFlags.Buffered,
                            cancellationToken: cancellationToken));
        }
        #endregion

        #region Localized
        /// <summary>
        /// Retrieves a collection of localized textual values associated with the specified column and locale.
        /// </summary>
        /// <param name="columnId">The identifier of the database column for which to retrieve localized values.</param>
        /// <param name="localeId">The identifier of the locale for which to retrieve localized values.</param>
        /// <returns>An enumerable collection of localized value records for the specified column and locale. Returns an empty
        /// collection if no values are found.</returns>
        public IEnumerable<vColumnValueLoc> LocalizedValues(int columnId, int localeId)
        {
            using IConnectionScope scope = dbContext.GetScope();
            return scope.Connection.Query<vColumnValueLoc>(
                                                            @"
                    SELECT *
                    FROM vColumnValueLoc
                    WHERE liColumnId = @columnId
                    AND ColumnValueLocaleId = @localeId
                    ORDER BY nOrder",

                                                            new { columnId, localeId },
                                                            scope.Transaction, buffered: true);
        }
        #endregion
        public IEnumerable<vColumnValueLoc> SuggestValues(int columnId, int? sectionId, string query, int localeId, int top = 100)
        {
            Log.Trace("{ColumnId} {SectionId} {Query} {LocaleId} {Top}", columnId, sectionId, query, localeId, top);

            // A zero or negative top would give an empty or invalid TOP clause, so it is replaced
            // by 100.
            if (top <= 0)
            {
                top = 100; //default
            }

            // The filter and the pattern are both left out for a null or empty query, so every
            // value in the locale is returned.
            string queryFilter = string.IsNullOrEmpty(query)
                ? string.Empty
                : @"AND LocalizedColumnValue COLLATE Latin1_General_CI_AI LIKE @query ESCAPE '\'";
            // Wildcard characters in the user's text are escaped, so it matches as a literal
            // substring. For example, "50%" becomes "%50\%%".
            string queryPattern = string.IsNullOrEmpty(query)
                ? null
                : "%" + EscapeLikePattern(query) + "%";

            using IConnectionScope scope = dbContext.GetScope();
            // A value with no section is always included. A null sectionId also lets values from
            // any section through.
            string sqlSearch = $@"
                    select TOP (@top) * 
                    from vColumnValueLoc 
                    where
                        (liHdSectionId is NULL OR (@sectionId is NULL OR liHdSectionId=@sectionId)) AND
                        liColumnId=@columnId and
                        ColumnValueLocaleId = @localeId
                        {queryFilter}
                    order by nOrder";
            return scope.Connection.Query<vColumnValueLoc>(sqlSearch,
                                                           new
                                                           {
                                                               sectionId = sectionId,
                                                               columnId = columnId,
                                                               localeId = localeId,
                                                               top = top,
                                                               query = queryPattern
                                                           }, scope.Transaction, buffered: true);
        }

        /// <summary>
        /// The backslash must be escaped first. Otherwise the backslashes added for the other
        /// characters would be doubled. Only '[' needs escaping, because ']' on its own is literal
        /// in LIKE.
        /// </summary>
        private static string EscapeLikePattern(string value)
        {
            return value.Replace(@"\", @"\\")
                        .Replace("%", @"\%")
                        .Replace("_", @"\_")
                        .Replace("[", @"\[");
        }
    }
}
