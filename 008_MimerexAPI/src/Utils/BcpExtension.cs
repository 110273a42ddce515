/*
 * Bulk-inserts a sequence of entities into SQL Server through SqlBulkCopy. BulkInsert builds a
 * BcpSettings and opens its own transaction when none is given. It then calls PerformBulkInsert,
 * which runs Setup (destination, timeout, batch size, column mappings, then schema checks against
 * INFORMATION_SCHEMA), creates a '#' temp table if one is named, and writes the data after loading
 * it into a DataTable. Property selection everywhere goes through GetFilteredProps, and every
 * property name passes through ParsePropNameToColName, so the mappings, the checks and the temp
 * table columns all follow one leading-underscore rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using Mimerex.API.Common.Model.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using FastMember;
using Microsoft.Data.SqlClient;

namespace Mimerex.API.Utils;

public static class BcpExtension
{
    /// <summary>
    /// Batch size presets for the batchSize argument of BulkInsert; BulkInsert's own default of
    /// 1000 equals MdBatchSize.
    /// </summary>
    public const    int                  XsBatchSize        = 50;
    public const    int                  SmBatchSize        = 100;
    public const    int                  MdBatchSize        = 1000;
    public const    int                  LgBatchSize        = 10000;
    /// <summary>
    /// Default options for BulkInsert: constraints are checked and insert triggers fire on the
    /// destination, which a plain SqlBulkCopy skips by default.
    /// </summary>
    public const    SqlBulkCopyOptions    FireTriggersOptions    =SqlBulkCopyOptions.CheckConstraints|SqlBulkCopyOptions.FireTriggers;

    /// <summary>
    /// Carries the per-call values from BulkInsert to Setup and CreateTempTable; Type is the
    /// element type T, used for property reflection and as the default table name.
    /// </summary>
    private class BcpSettings
    {
        public    int                  CommandTimeout { get; set; }
        public    int                  BatchSize { get; set; }
        public    SqlBulkCopyOptions    Options { get; set; }
        public    string?               TableName { get; set; }
        public    Type                 Type { get; set; }

        public BcpSettings(int commandTimeout, int batchSize, string? tableName , SqlBulkCopyOptions options, Type type)
        {
            CommandTimeout = commandTimeout;
            BatchSize = batchSize;
            TableName = tableName;
            Options = options;
            Type = type;
        }
    }

    /// <summary>
    /// Method fetch props from type, filtered by Computed and Ignore attributes
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private static IQueryable<PropertyInfo> GetFilteredProps(Type type, bool includeComputed)
    {
        // With includeComputed true, keeps only public instance properties marked Computed or
        // Ignore; with false, keeps only those marked with neither, so the two calls split the
        // properties into disjoint sets.
        return type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(prop => includeComputed ? 
                prop.IsDefined(typeof(ComputedAttribute)) ||  
                    prop.IsDefined(typeof(IgnoreAttribute)) :
                !prop.IsDefined(typeof(ComputedAttribute)) && 
                    !prop.IsDefined(typeof(IgnoreAttribute)))
            .AsQueryable();
    }

    private static IQueryable<PropertyInfo> GetProps(Type type)
    {
        return GetFilteredProps(type, false);
    }

    private static IEnumerable<string> GetPropNames(Type type)
    {
        return GetProps(type).Select(p => p.Name);
    }

    private static IEnumerable<string> GetComputedPropNames(Type type)
    {
        return GetFilteredProps(type, true).Select(p => p.Name);
    }

    /// <summary>
    /// Method parses Dapper.Contrib property name to the database name (eg "_Name" to "Name")
    /// </summary>
    /// <param name="propName"></param>
    /// <returns></returns>
    private static string ParsePropNameToColName(string propName)
    {
        // Strips exactly one leading underscore unless there are two: "_Name" gives "Name", while
        // "__Id" and "Name" stay unchanged.
        if(propName.StartsWith('_') && !propName.StartsWith("__"))
        {
            return propName.Substring(1);
        }
        else
        {
            return propName;
        }
    }

    /// <summary>
    /// Called only with a non-empty difference set. Does not throw when the database returned no
    /// columns for the name (a name matching no table passes), when the type is tHdTicket, or when
    /// the type is tPerson and PersonPortrait is the only difference.
    /// </summary>
    private static void ResolveNameDifferences(IEnumerable<string> dbColumnNames, IEnumerable<string> diffNames, Type type){
        
        // when entity properties exist while database columns are missing
        if (dbColumnNames.Any() && type != typeof(tHdTicket))
        {
            // if diffNames contain only PersonPortrait for type tPerson, because PersonPortrait is situational prop
            if(type == typeof(tPerson) && diffNames.SequenceEqual(new [] { "PersonPortrait" }))
            {
                return;
            }
            // The message lists every differing name, e.g. "Invalid tPerson column names: Foo,
            // PersonPortrait".
            throw new ApplicationException($"Invalid {type.Name} column names: {string.Join(", ", diffNames)}");
        }
    }

    /// <summary>
    /// Method compares computed database column names with Type property names and throws when difference occurs. 
    /// </summary>
    /// <param name="type"></param>
    /// <exception cref="ApplicationException"></exception>
    private static void CheckComputedColumnNames(SqlConnection connection, SqlTransaction transaction, Type type){

        // The table is looked up as type.Name, not BcpSettings.TableName, so a custom or temp
        // destination is checked against the table named after the entity type.
        var dbColumnNames = connection.Query<string>(@"SELECT COLUMN_NAME
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_NAME = @tableName
    AND COLUMNPROPERTY(OBJECT_ID(TABLE_NAME), COLUMN_NAME, 'IsComputed') = 1
ORDER BY COLUMN_NAME ASC", new { tableName = type.Name}, transaction).ToHashSet(StringComparer.Ordinal);

        // PropNames with VirtualColumns mapper parsed
        var propNames = GetComputedPropNames(type).Select(ParsePropNameToColName).ToHashSet(StringComparer.Ordinal);

        var symmetricDiff = new HashSet<string>(dbColumnNames, StringComparer.Ordinal);
        // One-directional: only database computed columns that have no Computed or Ignore property
        // remain; such properties without a computed column are not reported.
        symmetricDiff.ExceptWith(propNames);  
        

        if( symmetricDiff.Count != 0){
            ResolveNameDifferences(dbColumnNames, symmetricDiff, type);
       }
    }

    /// <summary>
    /// Method compares database column names with Type property names and throws when difference occurs. 
    /// </summary>
    /// <param name="type"></param>
    /// <exception cref="ApplicationException"></exception>
    private static void CheckColumnNames(SqlConnection connection, SqlTransaction transaction, Type type){
        
        var dbColumnNames = connection.Query<string>(@"SELECT COLUMN_NAME
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_NAME = @tableName
    AND COLUMNPROPERTY(OBJECT_ID(TABLE_NAME), COLUMN_NAME, 'IsComputed') = 0
ORDER BY COLUMN_NAME ASC", new { tableName = type.Name}, transaction).ToHashSet(StringComparer.Ordinal);

        // PropNames with VirtualColumns mapper parsed
        var propNames = GetPropNames(type).Select(ParsePropNameToColName).ToHashSet(StringComparer.Ordinal);

        var symmetricDiff = new HashSet<string>(dbColumnNames, StringComparer.Ordinal);
        // Symmetric: reports both non-computed columns lacking a property and mapped properties
        // lacking a column, e.g. db {Id, Name} against props {Id, Title} gives {Name, Title}.
        symmetricDiff.SymmetricExceptWith(propNames);

        if (symmetricDiff.Count != 0)
        {
            ResolveNameDifferences(dbColumnNames, symmetricDiff, type);
        }
    }

    /// <summary>
    /// Mappings cover only properties without Computed or Ignore, so those members, although
    /// present in the DataTable from Load, are not sent to the server.
    /// </summary>
    private static void AddColumnMapping(SqlBulkCopy bcp, Type type)
    {
        var sourcePropNames = GetPropNames(type);

        foreach (var sourcePropName in sourcePropNames)
        {
            // parse source prop to db column name
            var destColName = ParsePropNameToColName(sourcePropName);

            // The source is the property name, which is the DataTable column name; the destination
            // is the parsed column name.
            bcp.ColumnMappings.Add(sourcePropName, destColName);
        }

        // add column mapping for tHdTicket FTS only when creating table (obtained data already have set that column)
        if(type.Name == "tHdTicket")
            bcp.ColumnMappings.Add("FullTextSearch", "FullTextSearch");
    }

    /// <summary>
    /// Mappings are added before the schema checks; either check may throw, and in that case
    /// nothing is written.
    /// </summary>
    private static void Setup(SqlConnection connection, SqlTransaction transaction, SqlBulkCopy bcp, BcpSettings settings)
    {
        bcp.DestinationTableName = settings.TableName == null ? settings.Type.Name : settings.TableName;
        bcp.BulkCopyTimeout      = settings.CommandTimeout;
        bcp.BatchSize            = settings.BatchSize;
        // EnableStreaming affects IDataReader sources; the DataTable passed later is already fully
        // in memory.
        bcp.EnableStreaming      = true;

        AddColumnMapping(bcp, settings.Type);

        CheckComputedColumnNames(connection, transaction, settings.Type);
        CheckColumnNames(connection, transaction, settings.Type);
    }

    private static DataTable Load<T>(IEnumerable<T> data)
    {
        // FastMember's ObjectReader exposes each member of T as a column named after it;
        // DataTable.Load copies every row into memory before the reader is disposed.
        using var reader = ObjectReader.Create(data);
        
        var dataTable = new DataTable();
        dataTable.Load(reader);

        return dataTable;
    }

    /// <summary>
    /// Vytvoří tabulku pro zadaný datový typ
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="transaction"></param>
    private static void CreateTempTable(SqlConnection connection, SqlTransaction transaction, BcpSettings settings)
    {
        // Jméno a typ každé Property vložíme do stringBuilder
        StringBuilder stringBuilder = new StringBuilder();
        // Columns come from the same filtered properties and name parsing as the column mappings,
        // so each mapping has a matching temp column.
        foreach (PropertyInfo prop in GetProps(settings.Type))
        {
            Type propType = prop.PropertyType;
            Type? underlyingType = Nullable.GetUnderlyingType(propType);

            Type type = underlyingType ?? propType;
            // Nullable<T> and reference types such as string produce null columns; other value
            // types produce not null columns.
            var nullable = underlyingType != null || !propType.IsValueType;

            string propTypeString;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String:
                    propTypeString = "nvarchar(max)";
                    break;
                case TypeCode.Int32:
                    propTypeString = "int";
                    break;
                case TypeCode.Decimal:
                    propTypeString = "numeric(38, 10)";
                    break;
                case TypeCode.Double:
                    propTypeString = "float";
                    break;
                case TypeCode.DateTime:
                    propTypeString = "datetime2";
                    break;
                case TypeCode.Boolean:
                    propTypeString = "bit";
                    break;
                default:
                    // Any other property type, such as long or Guid, stops table creation with
                    // this exception.
                    throw new ArgumentException($"Invalid type: {propType}");
            }


            // Example: int? Age gives "    Age int null," and string _Name gives "    Name
            // nvarchar(max) null,".
            stringBuilder.Append($"    {ParsePropNameToColName(prop.Name)} {propTypeString}{(nullable ? " null" : " not null")},\n");
        }
        // Trimming the final ",\n" keeps the column list valid SQL; with no properties the body
        // stays empty.
        if (stringBuilder.Length > 0)
        {
            // row ",\n" delete
            stringBuilder.Length -= 2;
        }

        // Doubling ']' keeps the name inside one bracketed identifier, e.g. "#a]b" becomes
        // [#a]]b].
        string tableInsertString = $@"create table [{settings.TableName?.Replace("]", "]]")}] (
{stringBuilder}
);";

        connection.Execute(tableInsertString, transaction: transaction);
    }

    private static void PerformBulkInsert<T>(IEnumerable<T> data, SqlConnection connection, SqlTransaction transaction, BcpSettings settings)
    {
        // The bulk copy is enlisted in the given transaction, so the check queries, table creation
        // and insert all run in one transaction.
        using var bcp = new SqlBulkCopy(connection, settings.Options, transaction);

        Setup(connection, transaction, bcp, settings);

        // Only names starting with '#' get a table created here; any other destination must
        // already exist.
        if (settings.TableName is not null && settings.TableName.StartsWith('#'))
        {
            CreateTempTable(connection, transaction, settings);
        }

        using var dataTable = Load(data);
        bcp.WriteToServer(dataTable);
    }

    /// <summary>
    /// Extension entry point; the connection must already be open, because BeginTransaction and
    /// SqlBulkCopy do not open it.
    /// </summary>
    public static void BulkInsert<T>(this SqlConnection connection, IEnumerable<T> data,
        SqlTransaction? transaction = null,
        int commandTimeout = 600, int batchSize = 1000, string? tableName = null,
        SqlBulkCopyOptions options = FireTriggersOptions, 
        bool clearData = true)
    {
        // if not any, nothing to do
        if(!data.Any())
            return;

        var settings = new BcpSettings(commandTimeout, batchSize, tableName, options, typeof(T));

        // when transaction was provided, use BCP inside it and do not manage transaction
        if (transaction is not null)
        {
            PerformBulkInsert(data, connection, transaction, settings);
        }
        else
        {
            // Without a caller transaction, the whole insert commits or rolls back as one unit,
            // and a failure is rethrown after rollback.
            using var localTransaction = connection.BeginTransaction();
                
            try
            {
                PerformBulkInsert(data, connection, localTransaction, settings);
                localTransaction.Commit();
            }
            catch(Exception)
            {
                localTransaction.Rollback();
                throw;
            }
        }

        // Reached only on success, since failures rethrow above; with clearData true a List<T>
        // passed in is emptied, while a lazy sequence is left alone.
        if(clearData && data is ICollection<T> c)
        {
            c.Clear();
        }
    }
}
