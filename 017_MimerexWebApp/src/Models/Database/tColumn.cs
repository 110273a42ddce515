/*
 * Describes the rows of dbo.tColumn, the metadata for custom columns, and offers static helpers
 * that read them and their value lists, mostly from the localized views vColumnLoc and
 * vColumnValueLoc. The SQL type and length of a column load lazily. DbType and DbLength call
 * LoadColumnSchemaInfo on first read, which takes Type and MaxLength from a one-hour cache keyed
 * by table and column. The dynamic constructor and CustomColumns fill those fields up front, so
 * such instances need no lookup. ColumnType derives an enum from DbType, bUseColumnValue and Type,
 * and ColumnTypeWithLength renders it as SQL text. CustomColumns caches per table and locale, and
 * Delete removes that same cache key after dropping the column.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Dapper.Contrib maps this class to dbo.tColumn; properties marked [Ignore] are left out of
    /// inserts and updates.
    /// </summary>
    [Table("dbo.tColumn")]
    public class tColumn
    {
        public static readonly int ImpactUrgencyDefault = 2;
        public static readonly int PriorityDefault = 3;
        
        /// <summary>
        /// If something changes in a custom column, the cache for this table needs to be deleted
        /// </summary>
        public const string CustomColumnsCacheId = "CustomColumnsCache";

        /// <summary>
        /// Stays null until schema info is set, either by SetDbInfo, the dynamic constructor or
        /// LoadColumnSchemaInfo.
        /// </summary>
        private SqlDbType? _type;
        private int? _length;
        private bool _lengthCached; // _length may be legitimately null (nvarchar(max)), so we need another property to track whether we've fetched the info

        public virtual bool bUseColumnValue { get; set; }
        [Key]
        public virtual int iColumnId { get; set; }
        public virtual bool IncludeInIntegrations { get; set; }
        public virtual bool Localize { get; set; }
        /// <summary>
        /// CustomColumns hands this value to SetDbInfo as the length, so for those instances it is
        /// what DbLength returns.
        /// </summary>
        public virtual int? MaxLength { get; set; }
        public virtual string mDescription { get; set; }
        public virtual bool Multiline { get; set; }
        /// <summary>
        /// CustomColumns orders by this and then by iColumnId, so equal orders fall back to id
        /// order.
        /// </summary>
        public virtual double nOrder { get; set; }
        public virtual int? Precision { get; set; }
        /// <summary>
        /// A non-null value marks a removed column; the lookups filter on Removed IS NULL, and
        /// GetById returns such a row only when includeRemoved is true.
        /// </summary>
        public virtual DateTime? Removed { get; set; }
        public virtual int? RoleId { get; set; }
        public virtual string sColumn { get; set; }
        public virtual string sTable { get; set; }
        public virtual string sTitle { get; set; }
        /// <summary>
        /// Raw type name as stored, such as "int", "nvarchar" or "user"; DbTypeFromString maps
        /// "user" to Int, and ColumnType reads this text again to tell the two apart.
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// Filled from vColumnLoc rows or by the dynamic constructor; not a column of tColumn.
        /// </summary>
        [Ignore]
        public string LocalizedTitle { get; set; }

        [Ignore]
        public string LocalizedDescription { get; set; }

        [Ignore]
        public int? Order { get; set; }

        [Ignore]
        public int? Column { get; set; }

        /// <summary>
        /// Both JSON serializers skip this property, so serializing a column does not run the
        /// getter, which can reach the cache or the database.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [Ignore]
        public virtual SqlDbType DbType
        {
            get
            {
                // If the load fails, _type stays null, and every later read tries again and
                // returns NVarChar meanwhile.
                if (!_type.HasValue)
                    if (!LoadColumnSchemaInfo())
                        return SqlDbType.NVarChar; // we've ventured pretty far so if we can't check check the schema let's just go with the generic type
                return _type.Value;
            }
        }

        [Ignore]
        public ColumnTypeValue ColumnType
        {
            get
            {
                // Example: DbType Int with Type "user" gives User even when bUseColumnValue is
                // true; Int with bUseColumnValue true and another Type gives IntWithValueList. In
                // this class _type is only set through DbTypeFromString, which yields just the six
                // handled types.
                switch (DbType)
                {
                    case SqlDbType.Int:
                        if (Type == "user")
                            return ColumnTypeValue.User;
                        return bUseColumnValue ? ColumnTypeValue.IntWithValueList : ColumnTypeValue.Int;

                    case SqlDbType.NVarChar:
                        return bUseColumnValue ? ColumnTypeValue.NvarcharWithValueList : ColumnTypeValue.Nvarchar;

                    case SqlDbType.Bit:
                        return ColumnTypeValue.Bit;

                    case SqlDbType.Float:
                        return ColumnTypeValue.Float;

                    case SqlDbType.DateTime:
                        return ColumnTypeValue.DateTime;

                    case SqlDbType.Date:
                        return ColumnTypeValue.Date;

                    default:
                        throw new InvalidOperationException("DbType " + DbType.ToString() + " is not supported.");
                }
            }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [Ignore]
        public int? DbLength
        {
            get
            {
                // A failed load also returns null, the same value a column without a fixed length
                // has.
                if (!_lengthCached)
                    if (!LoadColumnSchemaInfo())
                        return null;
                return _length;
            }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [Ignore]
        public string ColumnTypeWithLength
        {
            get
            {
                if (this.ColumnType == ColumnTypeValue.Nvarchar || this.ColumnType == ColumnTypeValue.NvarcharWithValueList)
                {
                    // Example: DbLength 50 gives "nvarchar(50)" and -1 gives "nvarchar(max)"; a
                    // null length is not below zero and prints as empty text, giving "nvarchar()".
                    return ColumnTypeToString(this.ColumnType) + "(" + (this.DbLength < 0 ? "max" : this.DbLength.ToString()) + ")";
                }
                else
                {
                    // Both Int variants print as "int", and User prints as "user".
                    return ColumnTypeToString(this.ColumnType);
                }
            }
        }

        /// <summary>
        /// Do not delete. tColumn objects can be deserialized by Dapper, which uses the parameterless constructor
        /// </summary>
        public tColumn() { }

        /// <summary>
        /// Setting _lengthCached with the type means neither DbType nor DbLength will call
        /// LoadColumnSchemaInfo for this instance.
        /// </summary>
        private void SetDbInfo(SqlDbType type, int? length)
        {
            _type = type;
            _length = length;
            _lengthCached = true;
        }

        /// <summary>
        /// Builds a column from a dynamic row whose members use the row's own names, such as
        /// nLength and sType; type and length are set directly, so the instance never needs the
        /// schema lookup.
        /// </summary>
        public tColumn(dynamic tcolumn, string table)
        {
            this.iColumnId = tcolumn.iColumnId;
            this.sColumn = tcolumn.sColumn;
            this.sTitle = tcolumn.sTitle;
            this.mDescription = tcolumn.mDescription;
            this.sTable = table;
            this._length = tcolumn.nLength;
            this._lengthCached = true;
            // The converted type goes to _type, while the raw text is kept in Type so that
            // ColumnType can still tell "user" from "int".
            this._type = DbTypeFromString(tcolumn.sType);
            this.Type = tcolumn.sType;
            this.RoleId = tcolumn.RoleId;
            this.bUseColumnValue = tcolumn.bUseColumnValue;
            this.Multiline = tcolumn.Multiline;
            this.LocalizedTitle = tcolumn.LocalizedTitle;
            this.LocalizedDescription = tcolumn.LocalizedDescription;
            this.Localize = tcolumn.Localize;
            this.Precision = tcolumn.Precision;
            this.IncludeInIntegrations = tcolumn.IncludeInIntegrations;
        }

        /// <summary>
        /// Returns all columns for a Table from the database, cached per locale of the current person
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns></returns>
        public static IEnumerable<tColumn> CustomColumns(string tableName)
        {
            // Same key that Delete builds from CustomColumnsCacheId, so deleting a column evicts
            // this list.
            string cacheId = "CustomColumnsCache:" + tableName;
            // The current person's locale selects the entry inside the cached dictionary and is
            // passed to the factory as localeId; entries live for 60 minutes.
            return CacheUtil.GetOrCreateCachedDictionaryItem(cacheId, PersonPrincipal.CurrentPerson.LocaleId(), (int localeId) =>
            {
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    // Dapper's Query buffers by default and returns a list, so the changes made to
                    // each item below persist in the sequence that gets cached.
                    var columns = scope.Connection.Query<tColumn>(@"
                select vColumnLoc.* 
                from vColumnLoc 
                where sTable = @tableName AND Removed IS NULL AND ColumnLocaleId = @localeId
                ORDER BY nOrder, iColumnId ASC", new { tableName = tableName, localeId = localeId }, scope.Transaction);
                    // Copies the type and MaxLength from the view row into the lazy schema fields,
                    // so reading DbType on a cached column does not start a separate lookup.
                    columns.Map(col =>
                    {
                        col.SetDbInfo(DbTypeFromString(col.Type), col.MaxLength);
                        return true; // just here so that Map dosesn't error
                    });
                    return columns;
                }
            }, TimeSpan.FromMinutes(60));
        }

        /// <summary>
        /// A null or unknown name falls to the default branch and gives NVarChar; "user" and "int"
        /// both give Int.
        /// </summary>
        private static SqlDbType DbTypeFromString(string dbType)
        {
            switch (dbType)
            {
                case "user":
                    return SqlDbType.Int;
                case "int":
                    return SqlDbType.Int;
                case "nvarchar":
                    return SqlDbType.NVarChar;
                case "bit":
                    return SqlDbType.Bit;
                case "float":
                    return SqlDbType.Float;
                case "datetime":
                    return SqlDbType.DateTime;
                case "date":
                    return SqlDbType.Date;

                default: // if we fetch a new type from  database, but our code doesn't know how to deal with it, let's at least fall back to a sane default, nvarchar
                    return SqlDbType.NVarChar;
            }
        }

        /// <summary>
        /// Inverse of DbTypeFromString for the six handled types; it never yields "user", and any
        /// other SqlDbType prints as "nvarchar".
        /// </summary>
        public static string DbTypeToString(SqlDbType dbType)
        {
            switch (dbType)
            {

                case SqlDbType.Int:
                    return "int";
                case SqlDbType.NVarChar:
                    return "nvarchar";
                case SqlDbType.Bit:
                    return "bit";
                case SqlDbType.Float:
                    return "float";
                case SqlDbType.DateTime:
                    return "datetime";
                case SqlDbType.Date:
                    return "date";
                default:
                    return "nvarchar";
            }
        }

        /// <summary>
        /// Values are assigned explicitly, so reordering the members does not change the numbers
        /// behind them.
        /// </summary>
        public enum ColumnTypeValue
        {
            Int = 4,
            IntWithValueList = 5,
            Nvarchar = 6,
            NvarcharWithValueList = 7,
            Bit = 0,
            Float = 3,
            DateTime = 2,
            Date = 1,
            User = 8
        }

        /// <summary>
        /// Unlike DbTypeToString, it keeps User distinct and returns "user" for it.
        /// </summary>
        public static string ColumnTypeToString(ColumnTypeValue typeValue)
        {
            switch (typeValue)
            {
                case ColumnTypeValue.Int:
                case ColumnTypeValue.IntWithValueList:
                    return "int";

                case ColumnTypeValue.Nvarchar:
                case ColumnTypeValue.NvarcharWithValueList:
                    return "nvarchar";

                case ColumnTypeValue.Bit:
                    return "bit";

                case ColumnTypeValue.Float:
                    return "float";

                case ColumnTypeValue.DateTime:
                    return "datetime";

                case ColumnTypeValue.Date:
                    return "date";

                case ColumnTypeValue.User:
                    return "user";

                default: // if we fetch a new type from  database, but our code doesn't know how to deal with it, let's at least fall back to a sane default, nvarchar
                    return "nvarchar";
            }
        }

        /// <summary>
        /// Turns the SqlDbType into the general ADO.NET DbType used for command parameters; any
        /// unhandled type becomes String.
        /// </summary>
        public static System.Data.DbType ConvertSqlDbTypeToDbType(System.Data.SqlDbType dbType)
        {
            switch (dbType)
            {
                case System.Data.SqlDbType.Int:
                    return System.Data.DbType.Int32;
                case System.Data.SqlDbType.NVarChar:
                    return System.Data.DbType.String;
                case System.Data.SqlDbType.Bit:
                    return System.Data.DbType.Boolean;
                case System.Data.SqlDbType.Float:
                    return System.Data.DbType.Double;
                case System.Data.SqlDbType.DateTime:
                    return System.Data.DbType.DateTime;
                case System.Data.SqlDbType.Date:
                    return System.Data.DbType.Date;

                default:
                    return System.Data.DbType.String;

            }
        }

        /// <summary>
        /// Gets the id of a tColumn by the column name and table name
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="tableName">Table name where the column is</param>
        public static int GetId(string columnName, string tableName)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // FirstOrDefault on int yields 0 when nothing matches; when several live rows
                // match, the lowest nOrder, then the lowest id, wins.
                return scope.Connection.Query<int>(@"
                select tColumn.iColumnId from tColumn 
                where sTable=@table 
                    AND Removed IS NULL 
                    AND sColumn = @column
                ORDER BY nOrder,iColumnId ASC", new { table = tableName, column = columnName }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets a single tColumn object by its id
        /// </summary>
        /// <param name="id">The tColumn.iColumnId value</param>
        /// <param name="includeRemoved">Should this select include a removed (deleted) row in tColumn?</param>
        public static tColumn GetById(int id, bool includeRemoved = false)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The Removed check runs after the query so that includeRemoved can still return a
                // removed row; no row for the current locale gives null.
                var column = scope.Connection.Query<tColumn>("select * from vColumnLoc where iColumnId=@id and ColumnLocaleId = @columnLocaleId", new { id = id, columnLocaleId = PersonPrincipal.CurrentPerson.LocaleId() }, scope.Transaction).FirstOrDefault();
                if (column != null)
                {
                    if (column.Removed != null && !includeRemoved)
                        return null;
                }

                return column;
            }
        }


        /// <summary>
        /// Gets a single tColumn object by the column table and name
        /// </summary>
        /// <param name="columnName">The column field name</param>
        /// <param name="tableName">The column table name</param>
        public static tColumn GetByTableName(string columnName, string tableName)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // get caller locale
                var http = new HttpContextAccessor();
                int localeId;

                // With no HttpContext, the null-conditional chain gives null, and null == false is
                // false, so the person's locale is used; only an existing, unauthenticated request
                // takes the thread culture's LCID.
                if (http.HttpContext?.User.Identity?.IsAuthenticated == false)
                {
                    localeId = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.LCID;
                }
                else
                {
                    localeId = PersonPrincipal.CurrentPerson.LocaleId();
                }
                return scope.Connection.Query<tColumn>(@"
                select * from vColumnLoc where sTable=@table 
                    AND Removed IS NULL 
                    AND sColumn = @column
                    AND ColumnLocaleId = @localeId", new { table = tableName, column = columnName, localeId = localeId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets all columnvalues of a column
        /// </summary>
        /// <param name="columnId">Column to select values from</param>
        /// <returns></returns>
        public static IEnumerable<tColumnValue> Values(int columnId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Reads the raw tColumnValue table, with no locale filter, in nOrder order.
                return scope.Connection.Query<tColumnValue>(@"
                SELECT *
                FROM tColumnValue
                WHERE liColumnId = @Column
                ORDER BY nOrder", new { Column = columnId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Gets all columnvalues with the localized value
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        public static IEnumerable<tColumnValue> LocalizedValues(int columnId, int? localeId = null)
        {
            // An explicit localeId wins; otherwise the current person's locale is used.
            int locale = localeId != null ? (int)localeId : PersonPrincipal.CurrentPerson.LocaleId();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tColumnValue>(@"
                SELECT *
                FROM vColumnValueLoc
                WHERE liColumnId = @columnId
                AND ColumnValueLocaleId = @localeId
                ORDER BY nOrder", new { columnId = columnId, localeId = locale }, scope.Transaction);
            }
        }

        /// <summary>
        /// Gets the localized title of a column from the column id
        /// </summary>
        /// <param name="columnId">Column id</param>
        /// <param name="localeId"></param>
        /// <returns>Title string</returns>
        public static string LocalizedColumnName(int columnId, int? localeId = null)
        {
            int locale = localeId != null ? (int)localeId : PersonPrincipal.CurrentPerson.LocaleId();
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Null when the column has no row for that locale.
                var title = scope.Connection.Query<string>(@"
                SELECT LocalizedTitle FROM vColumnLoc where iColumnId = @columnId and ColumnLocaleId = @locale", new { columnId = columnId,locale=locale }, scope.Transaction).FirstOrDefault();
                return title;
            }
        }

        public static int GetColumnValueId(string tableName, string columnName, string columnValue)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // First throws InvalidOperationException when no value matches; with several
                // matches and no ORDER BY, which row comes first is not fixed.
                return scope.Connection.Query<int>(@"
                SELECT CV.iColumnValueId
                FROM tColumnValue CV
	                INNER JOIN tColumn C ON C.iColumnId = CV.liColumnId
                WHERE CV.mColumnValue = @Value 
                    AND C.sTable = @Table AND C.sColumn = @Column", new { Value = columnValue, Table = tableName, Column = columnName }, scope.Transaction).First();
            }
        }

        private bool LoadColumnSchemaInfo()
        {
            // The result is shared by every instance with the same table and column for one hour;
            // a null result means the caller falls back.
            var result = CacheUtil.GetOrCreateCachedItem(MakeColumnSchemaCacheId(this.sTable, this.sColumn), () =>
                    GetColumnSchemaInfoDbFetch(this.sTable, this.sColumn), TimeSpan.FromHours(1));

            if (result == null)
                return false;

            // An unknown stored type name becomes NVarChar here, as in DbTypeFromString.
            this._type = DbTypeFromString(result.Type);
            this._length = result.MaxLength;
            this._lengthCached = true;

            return true;
        }

        /// <summary>
        /// Public, so other code can build the same key to evict schema info; table "A" and column
        /// "B" give "ColumnSchemaInfoCache_A_B".
        /// </summary>
        public static string MakeColumnSchemaCacheId(string table, string column)
        {
            return "ColumnSchemaInfoCache_" + table + "_" + column;
        }

        /// <summary>
        /// Only Type and MaxLength are selected, so the returned object carries just those two
        /// values; it reads only its parameters, not this instance.
        /// </summary>
        private tColumn GetColumnSchemaInfoDbFetch(string table, string column)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var result = scope.Connection.Query<tColumn>(@"
                select top 1 Type, MaxLength from tColumn where sTable = @table and sColumn = @column and Removed is null", new { table = table, column = column }, scope.Transaction).FirstOrDefault();
                return result;
            }
        }

        public static void Delete(int id)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // GetById hides removed columns and returns null for unknown ids, in which case
                // the next lines throw NullReferenceException before anything is dropped.
                var column = GetById(id);
                var parameters = new DynamicParameters();
                parameters.Add("@sTable", column.sTable, dbType: System.Data.DbType.String);
                parameters.Add("@sColumn", column.sColumn, dbType: System.Data.DbType.String);
                scope.Connection.Execute("spCustomColumn_Drop", parameters,  commandType: CommandType.StoredProcedure);

                // now, delete the cache for this table
                string cacheId = CustomColumnsCacheId + ":" + column.sTable;
                // Evicts only the per-table list cache; the per-column schema cache keyed by
                // MakeColumnSchemaCacheId is left as is.
                CacheUtil.RemoveItem(cacheId);
            }
        }
    }
}
