/*
 * Reads and writes user-defined column values kept in per-entity custom tables such as
 * tHdTicketCust and tPersonCust. Reads look up the column's type in tColumn and run a statement
 * built at run time, so bit columns come back as 0 instead of NULL and flagged ticket int columns
 * return a localized label. UpdateValues converts each incoming value to the column's database
 * type, resolving list-backed int columns to value ids through the column and column-value
 * repositories, then inserts the row if needed and updates it. Every query runs on the connection
 * and transaction of a scope taken from the database context.
 */
using Mimerex.API.Utils;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Exceptions;
using Mimerex.Context.DB;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Mimerex.API.Common.Repository;

internal class CustomItemRepository : RepositoryBase, ICustomItemRepository
{
	private readonly IColumnRepository columnRepository;
	private readonly IColumnValueRepository columnValueRepository;

	public CustomItemRepository(IDbContext dbContext, IColumnRepository columnRepository, IColumnValueRepository columnValueRepository) : base(dbContext)
    {
		this.columnRepository = columnRepository;
		this.columnValueRepository = columnValueRepository;
	}

	/// <summary>
	/// One batch reads the column's type and bUseColumnValue flag and picks one of three
	/// statements. For example, an int column with the flag set returns cv.LocalizedColumnValue for
	/// localeId, a bit column holding NULL returns 0, and any other column returns the raw cell.
	/// localeId and ticketId are written into the text, while columnName travels as a parameter
	/// that sp_executesql forwards to the inner statement.
	/// </summary>
	public object GetTicketValue(string columnName, int ticketId, int localeId)
	{
		Log.Trace("{ColumnName} {TicketId} {LocaleId}", columnName, ticketId, localeId);

		string sql = $@"
                DECLARE @useColumnValue bit
                DECLARE @columnType nvarchar(128)
                DECLARE @cmd nvarchar(max)

                SELECT @useColumnValue = c.bUseColumnValue, @columnType = c.[Type] 
                FROM tColumn c
                WHERE c.sTable = N'tHdTicketCust' AND c.Removed IS NULL and c.sColumn = @columnName

                IF (@useColumnValue = 1 and @columnType = 'int')
	                BEGIN
		                SET @cmd = 
                            'select cv.LocalizedColumnValue as [value]
		                    from tHdTicketCust tc
		                    left join tColumn c on c.sTable = N''tHdTicketCust'' AND c.Removed IS NULL
		                    left join vColumnValueLoc cv on cv.liColumnId = c.iColumnId and cv.iColumnValueId = tc.' + QUOTENAME(@columnName) + ' and cv.ColumnValueLocaleId = {localeId}
		                    where tc.liHdTicketId = {ticketId} and c.sColumn = @columnName'	
	                END
                ELSE IF (@columnType = 'bit')
	                BEGIN
                    SET @cmd = 
                            'select ISNULL(tc.' + QUOTENAME(@columnName) + ',0) as [value]
		                    from tHdTicketCust tc
		                    left join tColumn c on c.sTable = N''tHdTicketCust'' AND c.Removed IS NULL
		                    where tc.liHdTicketId = {ticketId} and c.sColumn = @columnName'	
	                END
                ELSE
	                BEGIN
		                SET @cmd = 
                            'select tc.' + QUOTENAME(@columnName) + ' as [value]
		                    from tHdTicketCust tc
		                    left join tColumn c on c.sTable = N''tHdTicketCust'' AND c.Removed IS NULL
		                    where tc.liHdTicketId = {ticketId} and c.sColumn = @columnName'
	                END
                exec sp_executesql @cmd, N'@columnName nvarchar(4000)', @columnName";

		using (var scope = dbContext.GetScope())
		{
			return scope.Connection.ExecuteScalar(sql, new { columnName }, scope.Transaction);
		}
	}

	public DateTime? GetTicketDateTimeValue(string columnName, int ticketId)
	{
		Log.Trace("{ColumnName} {TicketId}", columnName, ticketId);

		// The column is read directly without consulting tColumn; doubling ] keeps the name inside
		// the brackets, so a]b becomes [a]]b].
		string sql = $@"select tc.[{columnName.Replace("]", "]]")}] as [value]
                from tHdTicketCust tc
                where tc.liHdTicketId = @ticketId";

		using (var scope = dbContext.GetScope())
		{
			return scope.Connection.ExecuteScalar<DateTime?>(sql, new { ticketId }, scope.Transaction);
		}
	}

	/// <summary>
	/// This getter and the four below differ only in the fixed custom-table name they pass, which
	/// PrepareQuery maps to that table's key column.
	/// </summary>
	public object GetPersonValue(string columnName, int personId)
	{
		Log.Trace("{ColumnName} {PersonId}", columnName, personId);
		return GetValue(columnName, personId, "tPersonCust");
	}

	public object GetSectionValue(string columnName, int sectionId)
	{
		Log.Trace("{ColumnName} {SectionId}", columnName, sectionId);
		return GetValue(columnName, sectionId, "tHdSectionCust");
	}

	public object GetSlaValue(string columnName, int slaId)
	{
		Log.Trace("{ColumnName} {SlaId}", columnName, slaId);
		return GetValue(columnName, slaId, "tSlaCust");
	}

	public object GetAccountValue(string columnName, int accountId)
	{
		Log.Trace("{ColumnName} {AccountId}", columnName, accountId);
		return GetValue(columnName,accountId, "tAccountCust");
	}

	public object GetTicketStateValue(string columnName, int stateId)
	{
		Log.Trace("{ColumnName} {StateId}", columnName, stateId);
		return GetValue(columnName, stateId, "TicketStateCust");
	}

	/// <summary>
	/// columnName is bound as a parameter for the tColumn lookup and QUOTENAME, while the table and
	/// recordId are already part of the text returned by PrepareQuery.
	/// </summary>
	private object GetValue(string columnName, int recordId, string custTableName)
	{
		Log.Trace("{ColumnName} {RecordId} {CustTableName}", columnName, recordId, custTableName);

		var cmd = PrepareQuery(columnName, recordId, custTableName);

		using (var scope = dbContext.GetScope())
		{
			return scope.Connection.ExecuteScalar(cmd, new { columnName }, scope.Transaction);
		}
	}


	private string PrepareQuery(string columnName, int recordId, string custTableName)
	{
		Log.Trace("{ColumnName} {RecordId} {CustTableName}", columnName, recordId, custTableName);

		// Any table name outside these five throws ArgumentException before any SQL is built.
		string idColumnName = custTableName switch
		{
			"tPersonCust" => "liPersonId",
			"tHdSectionCust" => "liHdSectionId",
			"tSlaCust" => "liSlaId",
			"tAccountCust" => "liAccountId",
			"TicketStateCust" => "TicketStateId",
			_ => throw new ArgumentException("Unknown custom column name " + custTableName + "."),
		};

		// For tSlaCust and recordId 7, the inner statement reads "from tSlaCust t where t.liSlaId
		// = 7". Unlike the ticket read, there is no localized list lookup, but bit columns still
		// map NULL to 0.
		string sql = $@"
                DECLARE @columnType nvarchar(128)
                DECLARE @cmd nvarchar(max)

                SELECT @columnType = c.[Type] 
                FROM tColumn c
                WHERE c.sTable = N'{custTableName}' AND c.Removed IS NULL and c.sColumn = @columnName

                IF (@columnType = 'bit')
	                BEGIN
                        SET @cmd = 
                            'select ISNULL(t.' + QUOTENAME(@columnName) + ',0) as [value]
                            from {custTableName} t
                            where t.{idColumnName} = {recordId}'
	                END
                ELSE
	                BEGIN
		                SET @cmd = 
                            'select t.' + QUOTENAME(@columnName) + ' as [value]
                            from {custTableName} t
                            where t.{idColumnName} = {recordId}'
	                END
                exec (@cmd)";

		return sql;
	}

	public IDictionary<string, object?> UpdateValues(IEnumerable<ColumnValue> columns, string tableName, int entityId, bool outputOldValues)
	{
		StringBuilder insertSqlMask = new StringBuilder();
		// A record whose custom table holds no row for it yet (nothing makes one when the record is made) gets
		// its row first, so the update stores the values.
		insertSqlMask.AppendLine("IF NOT EXISTS (SELECT 1 FROM {0} WHERE {1} = @RecordId) INSERT {0} ({1}) VALUES (@RecordId);");
		insertSqlMask.Append("UPDATE {0} SET ");
		// For columns A and B this yields "UPDATE {0} SET [A] = @p0, [B] = @p1".
		insertSqlMask.AppendLine(string.Join(", ", columns.Select((custcolumn, index) => QuoteIdentifier(custcolumn.ColumnName) + " = @p" + index)));

		DynamicParameters dynamicParameters = new DynamicParameters();
		int paramIndex = 0;
		foreach (var column in columns)
		{
			string paramName = "p" + paramIndex++;
			// An unknown type throws before any SQL runs, so the row is left untouched.
			var columnType = columnRepository.GetDbType(tableName, column.ColumnName) ?? throw new ValidationException("Unknown column db type of " + column.ColumnName);
			// "1" or "true" (any case) becomes true, and "0" or "false" becomes false. Any other
			// text keeps its value and goes to the parameter as it is.
			if (columnType == System.Data.SqlDbType.Bit && column.Value != null)
			{
				if (column.Value.ToString().Equals("1") || column.Value.ToString().ToLower().Equals("true"))
				{
					column.Value = true;
				}
				else if (column.Value.ToString().Equals("0") || column.Value.ToString().ToLower().Equals("false"))
				{
					column.Value = false;
				}

			}
			else if (columnType == System.Data.SqlDbType.Float && column.Value != null)
			{
				TryParseFloatValue(column);
			}
			else if (columnType == System.Data.SqlDbType.Int && column.Value != null)
			{
				TryParseIntValue(column, tableName, entityId);
			}
			// The SqlParameter only serves to map the SqlDbType to a DbType, for example Bit to
			// Boolean.
			var param = new SqlParameter("@" + paramName, columnType);
			dynamicParameters.Add(paramName, column.Value, param.DbType);
		}
		if (outputOldValues)
		{
			// T-SQL requires OUTPUT between SET and WHERE, which is why it is appended here,
			// before the WHERE line below.
			insertSqlMask.Append("OUTPUT ");
			// DELETED holds the row as it was before the update, so column A comes back as
			// [A_Old].
			insertSqlMask.AppendLine(columns.Reduce(", ", custcolumn => $"DELETED.{QuoteIdentifier(custcolumn.ColumnName)} AS {QuoteIdentifier(custcolumn.ColumnName + "_Old")}"));
		}
		insertSqlMask.AppendLine("WHERE {1} = @RecordId");
		dynamicParameters.Add("RecordId", entityId, System.Data.DbType.Int32);

		string insertSql = string.Format(insertSqlMask.ToString(), tableName, CustomTables.KeyMapping[tableName]);

		var values = new Dictionary<string, object?>();
		using (var scope = dbContext.GetScope())
		using (var reader = scope.Connection.ExecuteReader(insertSql, dynamicParameters, scope.Transaction))
		{
			// Only the first row is read, and DBNull becomes null in the returned dictionary.
			if (outputOldValues && reader.Read())
			{
				foreach (var column in columns)
				{
					var item = reader[column.ColumnName + "_Old"];
					if (item is DBNull) item = null;
					values[column.ColumnName] = item;
				}
			}
		}
		return values;
	}

	/// <summary>
	/// All columns must come from one sTable; a mix throws NotImplementedException. An empty list
	/// of columns, or an entity with no row, returns an empty list. Results follow the order of the
	/// columns.
	/// </summary>
	public IEnumerable<ColumnValue> GetValues(IEnumerable<tColumn> columns, int entityId)
	{
		if (columns.Select(c => c.sTable).Distinct().Count() > 1)
		{
			throw new NotImplementedException("Columns from multiple tables are not supported");
		}

		List<ColumnValue> result = new();
		if (columns.Any())
		{
			string table = columns.First().sTable;
			StringBuilder selectMask = new StringBuilder();
			selectMask.Append("select ");
			selectMask.AppendLine(string.Join(", ", columns.Select(c => QuoteIdentifier(c.sColumn))));
			selectMask.AppendLine("from {0}");
			selectMask.AppendLine("where {1} = @entityId");

			string selectSql = string.Format(selectMask.ToString(), table, CustomTables.KeyMapping[table]);

			var parameters = new DynamicParameters();
			parameters.Add("entityId", entityId, System.Data.DbType.Int32);

			using (var scope = dbContext.GetScope())
			using (var reader = scope.Connection.ExecuteReader(selectSql, parameters, scope.Transaction))
			{
				if (reader.Read())
				{
					foreach (var column in columns)
					{
						result.Add(new ColumnValue
						{
							ColumnName = column.sColumn,
							Value = reader[column.sColumn] is DBNull ? null : reader[column.sColumn]
						});
					}
				}
			}
		}
		return result;
	}

	private static string QuoteIdentifier(string name)
	{
		// Doubling ] keeps the name a single bracketed identifier, so x]y becomes [x]]y].
		return "[" + name.Replace("]", "]]") + "]";
	}

	/// <summary>
	/// NumberStyles.Float allows no thousands separators. Under a culture whose decimal mark is a
	/// comma, "1.5" therefore fails the first parse and gives 1.5 through the invariant culture. If
	/// both attempts fail, the value stays as it came in.
	/// </summary>
	private void TryParseFloatValue(ColumnValue customColumn)
	{
		// try to convert to appropriate format
		// first we try without setting format
		// if unsuccessful, we change format to InvariantCulture
		try
		{
			customColumn.Value = double.Parse(customColumn.Value.ToString(), System.Globalization.NumberStyles.Float);
		}
		catch (Exception)
		{
			try
			{
				customColumn.Value = double.Parse(customColumn.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{ }
		}
	}

	/// <summary>
	/// Only int columns flagged bUseColumnValue are converted; other int columns keep their value.
	/// The input is treated as a value id when DataType is Number and it parses as an int, and as
	/// display text otherwise. Both lookups pass entityId for tHdTicketCust and 0 for other tables.
	/// </summary>
	private void TryParseIntValue(ColumnValue customColumn, string tableName, int entityId)
	{
		var column = columnRepository.GetByName(tableName, customColumn.ColumnName) ?? throw new ValidationException("Unknown column db type of " + customColumn.ColumnName + ".");
		if (column.bUseColumnValue && column.Type == "int")
		{
			tColumnValue? columnValue;
			int id;
			if (customColumn.DataType == Database.ValueDataType.Number && int.TryParse(customColumn.Value.ToString(), out id))
			{
				columnValue = columnValueRepository.GetById(column.iColumnId, id, tableName == "tHdTicketCust" ? entityId : 0);
			}
			else
			{
				columnValue = columnValueRepository.GetByTextValue(column.iColumnId, customColumn.Value.ToString(), tableName == "tHdTicketCust" ? entityId : 0);
			}

			// The exception stops UpdateValues before its statement runs, so a value outside the
			// list changes nothing.
			customColumn.Value = columnValue?.iColumnValueId ?? throw new ValidationException($"Value {customColumn.Value} is not in list of allowed column values.");
		}
	}
}
