// Stand-in for SQL Server: one connection's session; runs T-SQL batches on a SQLite database file.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SQLitePCL;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Engine
{
	public sealed class Variable
	{
		public SqlType Type;
		public object Value;
	}

	/// <summary>A variable scope: a batch, a procedure call or a function call.</summary>
	public sealed class Frame
	{
		public readonly Dictionary<string, Variable> Vars = new(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Table variables live as SQLite temp tables, so rows written to them inside a transaction
		/// are undone by ROLLBACK, whereas SQL Server table variables keep their rows through a
		/// rollback.
		/// </summary>
		public readonly Dictionary<string, string> TableVars = new(StringComparer.OrdinalIgnoreCase);
		public readonly HashSet<string> Borrowed = new(StringComparer.OrdinalIgnoreCase);
		/// <summary>#temp tables made inside a procedure or dynamic SQL: they go when that scope ends.</summary>
		public readonly List<string> OwnedTemp = new();
		public string ProcName = "";
		public int ReturnValue;
		public object FunctionResult;
	}

	public enum Flow { Normal, Break, Continue, Return }

	public sealed class QueryResult
	{
		public string[] Names;
		public string[] DeclTypes;
		public string[] Tables;
		public string[] Origins;
		public List<object[]> Rows = new();
		public long Changes;
	}

	public sealed partial class Session : IDisposable
	{
		public readonly Server Server;
		public string Database;
		public readonly int Spid;
		SqliteConnection Db;
		sqlite3 H;

		public long TransactionId;
		int TranCount;
		readonly List<string> Savepoints = new();
		static long TranCounter = 0x1000;

		Frame Frame = new Frame();
		long RowCount;
		long? ScopeIdentity, LastIdentity;
		int LastError;
		SqlError CaughtError;
		bool NoCount;
		internal SqlError PendingFunctionError;
		int Depth;
		int TableVarCounter;
		IResultSink CurrentSink;
		long FetchStatus = -1;
		bool FmtOnly;
		bool XactAbort;
		int TryDepth;
		string BulkTable;
		List<string> BulkColumns;
		readonly Dictionary<string, Cursor> Cursors = new(StringComparer.OrdinalIgnoreCase);

		sealed class Cursor
		{
			public SelectStatement Select;
			public List<object[]> Rows;
			public int Position;
		}

		static readonly bool Trace = Environment.GetEnvironmentVariable("MX_SQL_TRACE") == "1";

		public Session(Server server, string database, int spid)
		{
			Server = server; Spid = spid;
			Open(database);
		}

		void Open(string database)
		{
			Db?.Dispose();
			Database = database;
			Db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Server.DatabasePath(database), Pooling = false, DefaultTimeout = 30 }.ToString());
			Db.Open();
			H = Db.Handle;
			Functions.Register(Db, this);
			Exec("PRAGMA journal_mode=WAL");
			Exec("PRAGMA busy_timeout=20000");
			Exec("PRAGMA case_sensitive_like=OFF");
			Exec("CREATE TABLE IF NOT EXISTS __mx_identity(tbl TEXT COLLATE NOCASE PRIMARY KEY, col TEXT COLLATE NOCASE, type TEXT)");
			Exec("CREATE TABLE IF NOT EXISTS __mx_routines(name TEXT COLLATE NOCASE PRIMARY KEY, kind TEXT, definition TEXT, created TEXT)");
			Exec("CREATE TABLE IF NOT EXISTS __mx_schemas(name TEXT COLLATE NOCASE PRIMARY KEY)");
			Exec("CREATE TABLE IF NOT EXISTS __mx_viewtext(name TEXT COLLATE NOCASE PRIMARY KEY, definition TEXT)");
			Exec("CREATE TABLE IF NOT EXISTS __mx_ignoredup(tbl TEXT COLLATE NOCASE PRIMARY KEY)");
		}

		public void Dispose()
		{
			try { if (TranCount > 0) Exec("ROLLBACK"); } catch { }
			Db?.Dispose();
		}

		/// <summary>Connection reset from the pool: variables, temp tables and (unless kept) the transaction go.</summary>
		public void Reset(bool keepTransaction)
		{
			if (!keepTransaction && TranCount > 0)
			{
				try { Exec("ROLLBACK"); } catch { }
				TranCount = 0; TransactionId = 0; Savepoints.Clear();
			}
			foreach (var t in Query("SELECT name FROM sqlite_temp_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", null).Rows.Select(r => (string)r[0]).ToList())
				Exec("DROP TABLE IF EXISTS temp." + Rewriter.Quote(t));
			Frame = new Frame();
			Cursors.Clear();
			FetchStatus = -1;
			NoCount = false;
			RowCount = 0; ScopeIdentity = null; LastIdentity = null; LastError = 0; CaughtError = null;
		}

		// ---------------------------------------------------------------- low level SQLite access

		void Exec(string sql) => Query(sql, null);

		public QueryResult Query(string sql, Frame frame, bool collect = true)
		{
			frame ??= Frame;
			if (Trace) Console.Error.WriteLine($"[sql {Spid}] {sql}");
			int rc = raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt stmt, out string tail);
			if (rc != raw.SQLITE_OK) throw MapError(raw.sqlite3_errmsg(H).utf8_to_string(), sql);
			try
			{
				if (stmt == null || stmt.IsInvalid) return new QueryResult { Names = Array.Empty<string>(), DeclTypes = Array.Empty<string>() };
				int pc = raw.sqlite3_bind_parameter_count(stmt);
				for (int i = 1; i <= pc; i++)
				{
					var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
					Bind(stmt, i, ParameterValue(name, frame));
				}
				int cols = raw.sqlite3_column_count(stmt);
				var r = new QueryResult { Names = new string[cols], DeclTypes = new string[cols], Tables = new string[cols], Origins = new string[cols] };
				for (int i = 0; i < cols; i++)
				{
					r.Names[i] = raw.sqlite3_column_name(stmt, i).utf8_to_string();
					r.DeclTypes[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
					r.Tables[i] = raw.sqlite3_column_table_name(stmt, i).utf8_to_string();
					r.Origins[i] = raw.sqlite3_column_origin_name(stmt, i).utf8_to_string();
				}
				while (true)
				{
					PendingFunctionError = null;
					rc = raw.sqlite3_step(stmt);
					if (rc == raw.SQLITE_ROW)
					{
						if (!collect) continue;
						var row = new object[cols];
						for (int i = 0; i < cols; i++)
						{
							switch (raw.sqlite3_column_type(stmt, i))
							{
								case raw.SQLITE_INTEGER: row[i] = raw.sqlite3_column_int64(stmt, i); break;
								case raw.SQLITE_FLOAT: row[i] = raw.sqlite3_column_double(stmt, i); break;
								case raw.SQLITE_TEXT: row[i] = raw.sqlite3_column_text(stmt, i).utf8_to_string(); break;
								case raw.SQLITE_BLOB: row[i] = raw.sqlite3_column_blob(stmt, i).ToArray(); break;
								default: row[i] = null; break;
							}
						}
						r.Rows.Add(row);
						continue;
					}
					if (rc == raw.SQLITE_DONE) break;
					if (PendingFunctionError != null) { var e = PendingFunctionError; PendingFunctionError = null; throw e; }
					throw MapError(raw.sqlite3_errmsg(H).utf8_to_string(), sql);
				}
				r.Changes = raw.sqlite3_changes(H);
				if (!string.IsNullOrWhiteSpace(tail)) throw new SqlError(40517, "The stand-in ran one statement but was given more: " + tail);
				return r;
			}
			finally
			{
				stmt?.Dispose();
			}
		}

		/// <summary>Output column names of a query, from SQLite's prepared statement (not run).</summary>
		public List<string> ColumnsOf(string sql)
		{
			int rc = raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt stmt, out string tail);
			if (rc != raw.SQLITE_OK) throw MapError(raw.sqlite3_errmsg(H).utf8_to_string(), sql);
			try
			{
				return Enumerable.Range(0, raw.sqlite3_column_count(stmt)).Select(i => raw.sqlite3_column_name(stmt, i).utf8_to_string()).ToList();
			}
			finally { stmt.Dispose(); }
		}

		/// <summary>Declared type of a query's first column (SQLite's decltype), without running it.</summary>
		public string DeclaredTypeOf(string sql)
		{
			int rc = raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt stmt, out string tail);
			if (rc != raw.SQLITE_OK) return null;
			try
			{
				if (raw.sqlite3_column_count(stmt) < 1) return null;
				var decl = raw.sqlite3_column_decltype(stmt, 0).utf8_to_string();
				if (decl != null && decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
				{
					var table = raw.sqlite3_column_table_name(stmt, 0).utf8_to_string();
					var origin = raw.sqlite3_column_origin_name(stmt, 0).utf8_to_string();
					if (table != null) return IdentityType(table, origin)?.ToString();
				}
				return decl;
			}
			finally { stmt.Dispose(); }
		}

		static void Bind(sqlite3_stmt stmt, int i, object v)
		{
			switch (v)
			{
				case null: raw.sqlite3_bind_null(stmt, i); break;
				case long l: raw.sqlite3_bind_int64(stmt, i, l); break;
				case double d: raw.sqlite3_bind_double(stmt, i, d); break;
				case string s: raw.sqlite3_bind_text(stmt, i, s); break;
				case byte[] b: raw.sqlite3_bind_blob(stmt, i, b); break;
				default: Bind(stmt, i, Values.ToStorage(v)); break;
			}
		}

		object ParameterValue(string name, Frame frame)
		{
			if (name.StartsWith("@__g_arg", StringComparison.OrdinalIgnoreCase)) return Values.ToStorage(InternalArgs[int.Parse(name.Substring(8))]);
			if (name.StartsWith("@__g_", StringComparison.OrdinalIgnoreCase)) return GlobalValue(name.Substring(5));
			if (frame.Vars.TryGetValue(name, out var v)) return v.Value;
			throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
		}

		public string GlobalParameter(string name) => "@__g_" + name.TrimStart('@').ToLowerInvariant();

		object GlobalValue(string name)
		{
			switch (name.ToLowerInvariant())
			{
				case "rowcount": return RowCount;
				case "identity": return LastIdentity;
				case "scope_identity": return ScopeIdentity;
				case "trancount": return (long)TranCount;
				case "error": return (long)LastError;
				case "spid": return (long)Spid;
				case "version": return "Microsoft SQL Server 2022 (stand-in on SQLite " + raw.sqlite3_libversion().utf8_to_string() + ")";
				case "servername": return "MIMEREX-SQL";
				case "fetch_status": return FetchStatus;
				case "nestlevel": return (long)Depth;
				// @@OPTIONS, @@DATEFIRST, @@LANGUAGE and @@PROCID give fixed values here, whereas
				// SQL Server reports the session's SET options, its SET DATEFIRST and SET LANGUAGE
				// settings and the running module's object id.
				case "options": return 0L;
				case "language": return "us_english";
				case "datefirst": return 7L;
				case "procid": return 0L;
				case "error_message": return CaughtError?.Message;
				case "error_number": return CaughtError == null ? null : (object)(long)CaughtError.Number;
				case "error_severity": return CaughtError == null ? null : (object)(long)CaughtError.Severity;
				case "error_state": return CaughtError == null ? null : (object)(long)CaughtError.State;
				case "error_line": return CaughtError == null ? null : (object)(long)Math.Max(1, CaughtError.LineNumber);
				case "error_procedure": return CaughtError?.Procedure;
				// XACT_STATE here is only 1 or 0; SQL Server also returns -1 when the open
				// transaction can no longer be committed.
				case "xact_state": return TranCount > 0 ? 1L : 0L;
			}
			throw new SqlError(40517, $"'@@{name}' is not supported by the SQL Server stand-in.");
		}

		public SqlType VariableType(string name) => Frame.Vars.TryGetValue(name, out var v) ? v.Type : null;

		public SqlError MapError(string message, string sql)
		{
			Match m;
			if ((m = Regex.Match(message, @"no such table: (?:\w+\.)?(.+)")).Success) return new SqlError(208, $"Invalid object name '{m.Groups[1].Value}'.");
			if ((m = Regex.Match(message, @"no such column: ""?([^""]+)""? - should this be")).Success) return new SqlError(207, $"Invalid column name '{m.Groups[1].Value}'.");
			if ((m = Regex.Match(message, @"no such column: (.+)")).Success) return new SqlError(207, $"Invalid column name '{m.Groups[1].Value.Split('.').Last()}'.");
			if ((m = Regex.Match(message, @"UNIQUE constraint failed: (.+)")).Success)
			{
				var items = m.Groups[1].Value.Split(", ");
				var table = items[0].Substring(0, Math.Max(0, items[0].LastIndexOf('.')));
				var cols = string.Join(", ", items.Select(i => i.Substring(i.LastIndexOf('.') + 1)));
				// This message names no constraint and no duplicate key value, both of which SQL
				// Server's error 2627 carries.
				return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint on ({cols}). Cannot insert duplicate key in object '{table}'.", 14);
			}
			if ((m = Regex.Match(message, @"NOT NULL constraint failed: (.+)\.([^.]+)$")).Success)
				return new SqlError(515, $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{Database}.{m.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
			if ((m = Regex.Match(message, @"no such function: (.+)")).Success) return new SqlError(195, $"'{m.Groups[1].Value}' is not a recognized built-in function name.", 15);
			if ((m = Regex.Match(message, @"table ""?(.+?)""? already exists")).Success) return new SqlError(2714, $"There is already an object named '{m.Groups[1].Value}' in the database.");
			if ((m = Regex.Match(message, @"index (.+) already exists")).Success) return new SqlError(1913, $"The operation failed because an index or statistics with name '{m.Groups[1].Value}' already exists.");
			if (message.Contains("database is locked") || message.Contains("database table is locked")) return new SqlError(1222, "Lock request time out period exceeded.");
			if ((m = Regex.Match(message, @"near ""(.+?)"": syntax error")).Success) return new SqlError(102, $"Incorrect syntax near '{m.Groups[1].Value}'. (stand-in SQL: {sql})", 15);
			if ((m = Regex.Match(message, @"duplicate column name: (.+)")).Success) return new SqlError(2705, $"Column names in each table must be unique. Column name '{m.Groups[1].Value}' is specified more than once.");
			if (message.Contains("FOREIGN KEY")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
			// SQLite errors that match none of the patterns above come out as error 50000 with
			// SQLite's own text, where SQL Server would raise its own numbered error.
			return new SqlError(50000, "SQLite: " + message + " (stand-in SQL: " + sql + ")");
		}

		// ---------------------------------------------------------------- entry points

		public void ExecuteBatch(string sql, IResultSink sink)
		{
			if (Trace) Console.Error.WriteLine($"[batch {Spid}] {sql}");
			var script = Parse(sql);
			var frame = new Frame();
			var saved = Frame;
			Frame = frame;
			CurrentSink = sink;
			try
			{
				foreach (var batch in script.Batches)
				{
					var flow = RunList(batch.Statements, sink);
					if (flow == Flow.Return) break;
				}
			}
			finally
			{
				DropTableVariables(frame);
				Frame = saved;
			}
		}

		static readonly Dictionary<string, TSqlScript> ParseCache = new();

		public static TSqlScript Parse(string sql)
		{
			lock (ParseCache)
			{
				if (ParseCache.TryGetValue(sql, out var cached)) return cached;
			}
			var parser = new TSql160Parser(true);
			var fragment = parser.Parse(new StringReader(sql), out IList<ParseError> errors);
			if (errors.Count > 0)
			{
				var e = errors[0];
				if (Trace) Console.Error.WriteLine($"[sql parse error] {e.Message} in:\n{sql}");
				// Every parse error becomes number 102 with the parser's text, and only the first
				// one is raised; SQL Server also uses other numbers, such as 156 for a misplaced
				// keyword.
				throw new SqlError(102, e.Message, 15) { LineNumber = e.Line };
			}
			var script = (TSqlScript)fragment;
			lock (ParseCache)
			{
				if (ParseCache.Count > 2000) ParseCache.Clear();
				ParseCache[sql] = script;
			}
			return script;
		}

		public int ExecuteRpc(string name, List<RpcParam> parameters, IResultSink sink)
		{
			CurrentSink = sink;
			var lower = name.ToLowerInvariant();
			if (lower == "sp_executesql")
			{
				if (parameters.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
				var sql = Convert.ToString(parameters[0].Value) ?? "";
				var frame = new Frame();
				var declared = parameters.Count > 1 ? ParseParameterDeclarations(Convert.ToString(parameters[1].Value) ?? "") : new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
				foreach (var p in parameters.Skip(2))
				{
					if (p.Value is TableValue tv) { frame.TableVars[p.Name] = TableFromValue(tv, p.Name); continue; }
					var type = declared.TryGetValue(p.Name, out var t) ? t : p.Type;
					frame.Vars[p.Name] = new Variable { Type = type, Value = Values.Coerce(p.Value, type) };
				}
				var script = Parse(sql);
				var saved = Frame;
				Frame = frame;
				Depth++;
				try
				{
					foreach (var batch in script.Batches)
						if (RunList(batch.Statements, sink) == Flow.Return) break;
					foreach (var p in parameters.Skip(2))
						if (p.Output && frame.Vars.TryGetValue(p.Name, out var v)) p.Value = v.Value;
				}
				finally
				{
					Depth--;
					DropTableVariables(frame);
					Frame = saved;
				}
				return 0;
			}
			var args = parameters.Select(p => new CallArgument { Name = p.Name, Value = p.Value is TableValue tv ? new TableArgument { Table = TableFromValue(tv, p.Name) } : p.Value, Output = p.Output, Type = p.Type }).ToList();
			int result;
			try
			{
				result = CallProcedure(ParseObjectName(name), args, sink);
			}
			finally
			{
				foreach (var a in args) if (a.Value is TableArgument ta) Exec("DROP TABLE IF EXISTS temp." + Rewriter.Quote(ta.Table));
			}
			foreach (var (p, a) in parameters.Zip(args))
				if (p.Output) p.Value = Values.Coerce(a.Value, p.Type);
			return result;
		}

		/// <summary>A table-valued parameter becomes a temp table of its table type, filled with the rows sent.</summary>
		string TableFromValue(TableValue tv, string name)
		{
			var table = CreateTableOfType(tv.TypeName, name);
			var cols = Query("SELECT name FROM pragma_table_info(@__g_arg0, 'temp') ORDER BY cid", null, true, table).Rows.Select(r => (string)r[0]).Take(tv.ColumnCount).ToList();
			InsertRows(table, cols, tv.Rows);
			return table;
		}

		/// <summary>"@a int, @b nvarchar(10) OUTPUT" → names and types.</summary>
		static Dictionary<string, SqlType> ParseParameterDeclarations(string text)
		{
			var result = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
			int depth = 0, start = 0;
			var parts = new List<string>();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '(') depth++;
				else if (text[i] == ')') depth--;
				else if (text[i] == ',' && depth == 0) { parts.Add(text.Substring(start, i - start)); start = i + 1; }
			}
			parts.Add(text.Substring(start));
			foreach (var part in parts)
			{
				var m = Regex.Match(part.Trim(), @"^(@\w+)\s+(?:AS\s+)?(.+?)(\s+(OUTPUT|OUT|READONLY))?\s*(=.*)?$", RegexOptions.IgnoreCase);
				if (m.Success) result[m.Groups[1].Value] = SqlType.Parse(m.Groups[2].Value) ?? SqlType.NVarCharMax;
			}
			return result;
		}

		public static (string schema, string name) ParseObjectName(string name)
		{
			var parts = Regex.Matches(name, @"\[(?:[^\]]|\]\])*\]|""[^""]*""|[^.\s]+").Select(m => Rewriter.Unquote(m.Value)).ToList();
			if (parts.Count == 1) return ("dbo", parts[0]);
			return (parts[^2].Length == 0 ? "dbo" : parts[^2], parts[^1]);
		}

		// ---------------------------------------------------------------- transactions

		public void BeginTransaction(string name, IResultSink sink)
		{
			if (TranCount == 0)
			{
				// BEGIN IMMEDIATE takes SQLite's write lock on the whole database file at once, so
				// a second session's transaction waits up to the 20-second busy timeout and then
				// fails as error 1222, while SQL Server locks only the rows and pages it touches.
				Exec("BEGIN IMMEDIATE");
				TransactionId = Interlocked.Increment(ref TranCounter);
				Savepoints.Clear();
				sink?.TranBegin(TransactionId);
			}
			TranCount++;
		}

		public void CommitTransaction(IResultSink sink)
		{
			if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			TranCount--;
			if (TranCount == 0)
			{
				Exec("COMMIT");
				var id = TransactionId;
				TransactionId = 0;
				Savepoints.Clear();
				sink?.TranEnd(true, id);
			}
		}

		public void RollbackTransaction(string name, IResultSink sink)
		{
			if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			if (!string.IsNullOrEmpty(name) && Savepoints.Contains(name, StringComparer.OrdinalIgnoreCase))
			{
				Exec("ROLLBACK TO " + Rewriter.Quote(name));
				return;
			}
			// A name that matches no savepoint rolls back the whole transaction here, even if it
			// is not the name given to BEGIN TRANSACTION; SQL Server raises error 6401 instead
			// when the name matches neither the outermost transaction nor a savepoint.
			Exec("ROLLBACK");
			TranCount = 0;
			var id = TransactionId;
			TransactionId = 0;
			Savepoints.Clear();
			sink?.TranEnd(false, id);
		}

		public void SaveTransaction(string name)
		{
			if (TranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
			Exec("SAVEPOINT " + Rewriter.Quote(name));
			Savepoints.Add(name);
		}

		// ---------------------------------------------------------------- names

		static readonly HashSet<string> CatalogSchemas = new(StringComparer.OrdinalIgnoreCase) { "sys", "INFORMATION_SCHEMA" };

		/// <summary>SQLite table name of schema.name: dbo (or none) drops, other schemas join with a dot.</summary>
		public string TableName(SchemaObjectName son)
		{
			var name = son.BaseIdentifier.Value;
			var schema = son.SchemaIdentifier?.Value;
			// Only tempdb is recognised as a database part: any other database name is ignored, so
			// a three-part name resolves in the current database rather than in the named one, as
			// SQL Server would.
			if (son.DatabaseIdentifier != null && son.DatabaseIdentifier.Value.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return name;
			return TableName(schema, name);
		}

		public string TableName(string schema, string name)
		{
			if (string.IsNullOrEmpty(schema) || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) || name.StartsWith("#")) return name;
			if (CatalogSchemas.Contains(schema)) return Catalog(schema, name);
			return schema + "." + name;
		}

		/// <summary>Tables with SET IDENTITY_INSERT ON in this session.</summary>
		public readonly HashSet<string> IdentityInsert = new(StringComparer.OrdinalIgnoreCase);

		public string TableVariableOrNull(string name) => Frame.TableVars.TryGetValue(name, out var t) ? t : null;

		public string TableVariable(string name)
		{
			if (Frame.TableVars.TryGetValue(name, out var t)) return t;
			throw new SqlError(1087, $"Must declare the table variable \"{name}\".", 15);
		}

		void DropTableVariables(Frame frame)
		{
			foreach (var t in frame.OwnedTemp)
			{
				try { Exec("DROP TABLE IF EXISTS temp." + Rewriter.Quote(t)); } catch { }
			}
			foreach (var (name, t) in frame.TableVars)
			{
				if (frame.Borrowed.Contains(name)) continue;
				try { Exec("DROP TABLE IF EXISTS temp." + Rewriter.Quote(t)); } catch { }
			}
		}

		// ---------------------------------------------------------------- results

		List<Column> Describe(QueryResult r, Rewriter rw, bool skipSet = false)
		{
			var cols = new List<Column>();
			for (int i = 0; i < r.Names.Length; i++)
			{
				var name = r.Names[i];
				SqlType type = null;
				if (rw != null && rw.Hints.TryGetValue(name, out var h)) type = h;
				if (type == null && r.DeclTypes[i] != null)
				{
					if (r.DeclTypes[i].Equals("INTEGER", StringComparison.OrdinalIgnoreCase) && r.Tables[i] != null)
						type = IdentityType(r.Tables[i], r.Origins[i]);
					type ??= SqlType.Parse(r.DeclTypes[i]);
				}
				if (type == null && rw != null && rw.InnerHints.TryGetValue(name, out var ih)) type = ih;
				type ??= Infer(r.Rows, i);
				if (name.StartsWith("__col")) name = "";
				cols.Add(new Column(name, type));
			}
			return cols;
		}

		static readonly Regex DateShape = new(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

		static SqlType Infer(List<object[]> rows, int i)
		{
			bool anyLong = false, anyDouble = false, anyText = false, anyBlob = false, allDates = true, big = false;
			int maxLen = 0;
			foreach (var row in rows)
			{
				switch (row[i])
				{
					case null: break;
					case long l: anyLong = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
					case double: anyDouble = true; break;
					case string s: anyText = true; maxLen = Math.Max(maxLen, s.Length); if (!DateShape.IsMatch(s)) allDates = false; break;
					case byte[]: anyBlob = true; break;
				}
			}
			if (anyText) return allDates ? SqlType.DateTime : maxLen > 4000 ? SqlType.NVarCharMax : new SqlType(TypeKind.NVarChar, 4000);
			if (anyBlob) return SqlType.VarBinaryMax;
			if (anyDouble) return SqlType.Float;
			if (anyLong) return big ? SqlType.BigInt : SqlType.Int;
			return SqlType.Int;
		}

		SqlType IdentityType(string table, string column)
		{
			var r = Query("SELECT type FROM __mx_identity WHERE tbl = @__g_arg0 AND col = @__g_arg1", null, true, table, column);
			return r.Rows.Count > 0 ? SqlType.Parse((string)r.Rows[0][0]) : SqlType.Int;
		}

		object[] InternalArgs;

		QueryResult Query(string sql, Frame frame, bool collect, params object[] args)
		{
			var saved = InternalArgs;
			InternalArgs = args;
			try { return Query(sql, frame, collect); }
			finally { InternalArgs = saved; }
		}

		void SendRows(QueryResult r, Rewriter rw, IResultSink sink)
		{
			var cols = Describe(r, rw);
			sink.Rows(cols, r.Rows);
			RowCount = r.Rows.Count;
			sink.Done(0xC1, NoCount ? null : r.Rows.Count);
		}
	}
}
