/*
 * Reads and imports rows of the tColumn table, which describes columns by table name and column
 * name, and maps physical column types to SqlDbType. Each public method opens a connection scope
 * from the injected context, runs one Dapper query or stored procedure inside that scope's
 * transaction, and disposes the scope on return. Lookups by name skip rows whose Removed is set,
 * and when several rows match they prefer the lowest nOrder, then the lowest iColumnId. Import
 * adds a column through a stored procedure and then calls GetId to write the new id back onto the
 * imported model.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Provides methods for performing operations related to columns in the database, such as retrieving and importing column information.
    /// </summary>
    /// <remarks>ColumnRepository implements the IColumnRepository interface. All database operations are executed using a
    /// connection scope that is disposed after each operation.</remarks>
    internal class ColumnRepository : RepositoryBase, IColumnRepository
    {
        public ColumnRepository(IDbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Gets column information by Id.
        /// </summary>
        /// <param name="columnId">Column Id.</param>
        public tColumn GetById(int columnId)
        {
            // Lookup by key goes through the inherited Get helper, so unlike the name lookups
            // below it applies no Removed filter here.
            return Get<tColumn>(columnId);
        }

        /// <summary>
        /// Name matching uses the database's default collation, whereas __GetID compares sColumn
        /// accent- and case-insensitively, so the two lookups can disagree for names that differ
        /// only in case or accents.
        /// </summary>
        private const string __GetByName =
@"
                    select * 
                    from tColumn 
                    where sTable=@tableName 
                        AND Removed IS NULL 
                        AND sColumn = @columnName
                    ORDER BY nOrder,iColumnId ASC";

        /// <summary>
        /// Gets column information by TableName and ColumnName.
        /// </summary>
        /// <param name="tableName">Table Name.</param>
        /// <param name="columnName">Column Name.</param>
        public tColumn? GetByName(string tableName, string columnName)
        {
            Log.Trace("{TableName} {ColumnName}", tableName, columnName);

            using IConnectionScope scope = dbContext.GetScope();
            // The anonymous object supplies @tableName and @columnName; when no row matches, or
            // the scope has no connection, the result is null.
            return scope.Connection?.QueryFirstOrDefault<tColumn>(__GetByName,
                                                                  new
                                                                  {
                                                                      TableName = tableName,
                                                                      ColumnName = columnName
                                                                  }, scope.Transaction);
        }

        /// <summary>
        /// The ORDER BY makes the returned id deterministic when several live rows share a table
        /// and column name, for example two rows with nOrder 1 and 2 yield the id of the nOrder 1
        /// row.
        /// </summary>
        private const string __GetID =
@"
select tColumn.iColumnId from tColumn 
where sTable=@table 
    AND Removed IS NULL 
    AND sColumn = @column COLLATE Latin1_General_CI_AI
ORDER BY nOrder,iColumnId ASC";

        /// <summary>
        /// Gets column id by TableName and ColumnName.
        /// </summary>
        /// <param name="tableName">Table Name.</param>
        /// <param name="columnName">Column Name.</param>
        public int GetId(string tableName, string columnName)
        {
            Log.Trace("{TableName} {ColumnName}", tableName, columnName);

            using IConnectionScope scope = dbContext.GetScope();
            // FirstOrDefault on an int sequence returns 0 when no row matches, so callers see 0
            // rather than null for an unknown column.
            return scope.Connection.Query<int>(__GetID,
                                               new
                                               {
                                                   table = tableName,
                                                   column = columnName
                                               }, scope.Transaction, buffered: true).FirstOrDefault();
        }

        /// <summary>
        /// Maps a SQL Server DATA_TYPE name to SqlDbType by exact, case-sensitive string match;
        /// anything not listed, such as "varchar" or "decimal", falls back to NVarChar.
        /// </summary>
        private SqlDbType DbTypeFromString(string dbType)
        {
            switch (dbType)
            {
                case "int": return SqlDbType.Int;
                case "nvarchar": return SqlDbType.NVarChar;
                case "bit": return SqlDbType.Bit;
                case "float": return SqlDbType.Float;
                case "datetime": return SqlDbType.DateTime;
                case "date": return SqlDbType.Date;
                // The fallback means this method never returns an unmapped value; null results
                // come only from GetDbType itself.
                default: return SqlDbType.NVarChar;
            }
        }

        /// <summary>
        /// Both table and column are compared accent- and case-insensitively, and without an ORDER
        /// BY, so if several live rows match, which row's Type is returned is not fixed.
        /// </summary>
        private const string __GetColumnType =
@"
                    SELECT [Type]
                    FROM tColumn
                    WHERE sTable = @table COLLATE Latin1_General_CI_AI 
                        AND sColumn = @column COLLATE Latin1_General_CI_AI
                        AND Removed IS NULL";

        /// <summary>
        /// Gets column type by TableName and ColumnName.
        /// </summary>
        /// <param name="table">Table Name.</param>
        /// <param name="column">Column Name.</param>
        public string GetColumnType(string table, string column)
        {
            Log.Trace("{Table} {Column}", table, column);

            using IConnectionScope scope = dbContext.GetScope();
            // ExecuteScalar reads the first column of the first row; the null-conditional calls
            // yield null when there is no connection or no row, otherwise the type text
            // lower-cased, e.g. "NVarChar" becomes "nvarchar".
            return scope.Connection?.ExecuteScalar<string>(__GetColumnType,
                                                           new { table, column },
                                                           scope.Transaction)?.ToLower();
        }

        #region Column DbType
        /// <summary>
        /// Reads the physical type from INFORMATION_SCHEMA rather than from tColumn.Type, so the
        /// result reflects the actual table definition; a table name existing in several schemas
        /// can produce more than one row.
        /// </summary>
        private const string __GetDbType =
@"
                            select 
                                INFORMATION_SCHEMA.COLUMNS.DATA_TYPE
                            from INFORMATION_SCHEMA.COLUMNS
                            where
                                INFORMATION_SCHEMA.COLUMNS.TABLE_NAME=@table
                                AND INFORMATION_SCHEMA.COLUMNS.COLUMN_NAME=@column";

        /// <summary>
        /// Gets column DbType by TableName and ColumnName.
        /// </summary>
        /// <param name="table">Table Name.</param>
        /// <param name="column">Column Name.</param>
        public SqlDbType? GetDbType(string table, string column)
        {
            Log.Trace("{Table} {Column}", table, column);

            using IConnectionScope scope = dbContext.GetScope();
            // Without a connection the method skips the query and reaches the final return of
            // null.
            if (scope.Connection != null)
            {
                var dbType = scope.Connection.ExecuteScalar<string>(__GetDbType,
                                                                    new
                                                                    {
                                                                        table = table,
                                                                        column = column
                                                                    }, scope.Transaction);
                // A null scalar means the table or column does not exist physically, which is
                // reported as null rather than as the NVarChar fallback.
                if (dbType != null)
                {
                    return DbTypeFromString(dbType);
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// The LEFT JOIN keeps columns without a role, giving RoleName null, and the aliases
        /// DataType and DataLength match the ColumnModel property names; this query does not filter
        /// on Removed.
        /// </summary>
        private const string __GetExportModelById =
@"SELECT
    c.iColumnId,
    c.sTable,
    c.sColumn,
    c.sTitle,
    c.mDescription,
    c.Multiline,
    c.Type AS [DataType], 
    c.MaxLength AS [DataLength],
    c.bUseColumnValue,
    c.nOrder,
    c.Localize,
    r.sRole AS [RoleName],
    c.[Precision],
    c.IncludeInIntegrations
FROM tColumn AS c
LEFT JOIN tRole AS r ON r.iRoleId = c.RoleId
WHERE c.iColumnId = @columnId";

        /// <summary>
        /// Gets export model for column.
        /// </summary>
        /// <param name="columnId" >Column Id.</param>
        public ColumnModel GetExportModelById(int columnId)
        {
            Log.Trace("{ColumnId}", columnId);
            using IConnectionScope scope = dbContext.GetScope();
            // Returns null when the id does not exist.
            return scope.Connection.Query<ColumnModel>(__GetExportModelById,
                                                       new { columnId = columnId }, scope.Transaction, buffered: true).FirstOrDefault();
        }

        /// <summary>
        /// Imports data to tColumn table.
        /// </summary>
        /// <param name="model">Imported model.</param>
        public void Import(ColumnXmlModel model)
        {
            Log.Trace("{STable} {SColumn}", model.sTable, model.sColumn);

            using IConnectionScope scope = dbContext.GetScope();
            // Parameters are typed explicitly so the stored procedure receives the intended SQL
            // types, e.g. nOrder as a double and the flags as booleans, whatever the model's CLR
            // types are.
            DynamicParameters values = new DynamicParameters();
            values.Add("@sTable", model.sTable, DbType.String);
            values.Add("@sColumn", model.sColumn, DbType.String);
            values.Add("@sTitle", model.sTitle, DbType.String);
            values.Add("@mDescription", model.mDescription, DbType.String);
            values.Add("@nOrder", model.nOrder, DbType.Double);
            values.Add("@bUseColumnValue", model.bUseColumnValue, DbType.Boolean);
            values.Add("@sType", model.DataType, DbType.String);
            values.Add("@nLength", model.DataLength, DbType.Int32);
            values.Add("@Multiline", model.Multiline, DbType.Boolean);
            values.Add("@Localize", model.Localize, DbType.Boolean);
            values.Add("@RoleId", model.RoleId, DbType.Int32);
            values.Add("@Precision", model.Precision, DbType.Int32);
            values.Add("@IncludeInIntegrations", model.IncludeInIntegrations, DbType.Boolean);
            // The procedure's result is not read; the new row's id is obtained by the name lookup
            // that follows.
            scope.Connection.Execute("spCustomColumn_Add", values, scope.Transaction, commandType: CommandType.StoredProcedure);
            // This runs after the insert inside the same outer scope, so it depends on the added
            // row being live and matching sTable and sColumn; if GetId finds nothing, NewColumnId
            // is set to 0.
            model.NewColumnId = GetId(model.sTable, model.sColumn);
        }

        /// <summary>
        /// Gets columns mapped to specified section type.
        /// </summary>
        /// <param name="sectionId">Section Id</param>
        public IEnumerable<tColumn> GetAllForSectionType(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            using IConnectionScope scope = dbContext.GetScope();
            // A column appears when it is linked through TicketTypeColumn to the ticket type of
            // the given section; removed columns are excluded, and an unknown section gives an
            // empty sequence.
            return scope.Connection.Query<tColumn>(@"
                    select c.*
                    from tColumn c
                    inner join TicketTypeColumn ttc on ttc.ColumnId = c.iColumnId
                    inner join tHdSection s on s.TicketTypeId = ttc.TicketTypeId
                    where s.iHdSectionId = @sectionId
                        and c.Removed is null", new { sectionId }, scope.Transaction, buffered: true);
        }

        /// <summary>
        /// Gets all columns.
        /// </summary>
        /// <param name="table">Table Name. </param>
        /// <param name="integrationExclusionFilter">Skip the columns that are not included in external integration.</param>
        public IEnumerable<tColumn> GetAll(string table, bool integrationExclusionFilter = false)
        {
            Log.Trace("{Table}", table);
            using IConnectionScope scope = dbContext.GetScope();
            // The interpolation only chooses between a fixed filter literal and an empty string,
            // while the table name still travels as a parameter; buffered: true reads all rows
            // before the scope is disposed, so the caller can enumerate safely after return.
            return scope.Connection.Query<tColumn>($@"
                    select * 
                    from tColumn 
                    where sTable = @table
                        and Removed is null {(integrationExclusionFilter ? "and IncludeInIntegrations = 1" : "")}", new { table }, scope.Transaction, buffered: true);
        }
    }
}
