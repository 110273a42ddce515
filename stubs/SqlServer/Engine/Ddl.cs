// Stand-in for SQL Server: DDL (tables, indexes, views, procedures, functions, schemas) kept in SQLite.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.Engine
{
	public sealed partial class Session
	{
		static string Q(string name) => Rewriter.Quote(name);

		bool RunDdl(TSqlStatement st, IResultSink sink)
		{
			switch (st)
			{
				case CreateTableStatement ct:
					{
						var table = TableName(ct.SchemaObjectName);
						if (ct.Definition == null) throw new NotSupported("CREATE TABLE without column list");
						CreateTable(ct.Definition, table, table.StartsWith("#"), new Rewriter(this, ct));
						if (table.StartsWith("#") && Depth > 0) Frame.OwnedTemp.Add(table);
						return true;
					}
				case AlterTableAddTableElementStatement add: AlterAdd(add); return true;
				case AlterTableAlterColumnStatement alt: AlterColumn(alt); return true;
				case AlterTableDropTableElementStatement drop: AlterDrop(drop); return true;
				case AlterTableRebuildStatement rb:
					IgnoreDupKey(TableName(rb.SchemaObjectName), rb.IndexOptions);
					return true;
				// These ALTER TABLE forms are accepted and do nothing. SQL Server enables or
				// disables constraints and triggers, or sets table options, for them.
				case AlterTableConstraintModificationStatement: case AlterTableSetStatement: case AlterTableTriggerModificationStatement: return true;
				case CreateIndexStatement ci:
					{
						var rw = new Rewriter(this, ci);
						var table = TableName(ci.OnName);
						var cols = string.Join(", ", ci.Columns.Select(c => Q(c.Column.MultiPartIdentifier.Identifiers[^1].Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : "")));
						var where = ci.FilterPredicate != null ? " WHERE " + rw.EmitCondition(ci.FilterPredicate) : "";
						var schema = table.StartsWith("#") ? "temp." : "";
						IgnoreDupKey(table, ci.IndexOptions);
						Query($"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX {schema}{Q(table + "." + ci.Name.Value)} ON {Q(table)} ({cols}){where}", Frame);
						return true;
					}
				case DropIndexStatement di:
					foreach (var clause in di.DropIndexClauses)
					{
						if (clause is DropIndexClause dic) Query($"DROP INDEX IF EXISTS {Q(TableName(dic.Object) + "." + dic.Index.Value)}", Frame);
						else if (clause is BackwardsCompatibleDropIndexClause bc) Query($"DROP INDEX IF EXISTS {Q(TableName(bc.Index.SchemaIdentifier?.Value, bc.Index.BaseIdentifier.Value) + "." + bc.Index.ChildIdentifier?.Value)}", Frame);
					}
					return true;
				case DropTableStatement dt:
					foreach (var o in dt.Objects)
					{
						var t = TableName(o);
						if (!dt.IsIfExists && !TableExists(t)) throw new SqlError(3701, $"Cannot drop the table '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.", 11);
						Query($"DROP TABLE IF EXISTS {Q(t)}", Frame);
						Query("DELETE FROM __mx_identity WHERE tbl = @__g_arg0", null, false, t);
					}
					return true;
				case DropViewStatement dv:
					foreach (var o in dv.Objects)
					{
						var t = TableName(o);
						if (!dv.IsIfExists && !ViewExists(t)) throw new SqlError(3701, $"Cannot drop the view '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.", 11);
						Query($"DROP VIEW IF EXISTS {Q(t)}", Frame);
						Query("DELETE FROM __mx_viewtext WHERE name = @__g_arg0", null, false, t);
					}
					return true;
				case DropProcedureStatement dp: DropRoutines(dp.Objects, dp.IsIfExists, "procedure"); return true;
				case DropFunctionStatement df: DropRoutines(df.Objects, df.IsIfExists, "function"); return true;
				// The schema row is deleted with no check that it exists or is empty. SQL Server
				// fails on a missing schema and on one that still holds objects.
				case DropSchemaStatement ds: Query("DELETE FROM __mx_schemas WHERE name = @__g_arg0", null, false, ds.Schema.BaseIdentifier.Value); return true;
				case CreateSchemaStatement cs:
					if (SchemaExists(cs.Name.Value)) throw new SqlError(2714, $"There is already an object named '{cs.Name.Value}' in the database.");
					Query("INSERT INTO __mx_schemas(name) VALUES (@__g_arg0)", null, false, cs.Name.Value);
					if (cs.StatementList != null) RunList(cs.StatementList, sink);
					return true;
				case TruncateTableStatement tt:
					{
						var t = TableName(tt.TableName);
						Query($"DELETE FROM {Q(t)}", Frame);
						// Removing the counter row makes the next identity value 1 whatever the
						// declared seed, while SQL Server's TRUNCATE TABLE restarts at the seed.
						Query("DELETE FROM sqlite_sequence WHERE name = @__g_arg0", null, false, t);
						return true;
					}
				case ViewStatementBody vb: CreateView(vb); return true;
				case ProcedureStatementBody pb: StoreRoutine(pb, pb.ProcedureReference.Name, "P"); return true;
				case FunctionStatementBody fb:
					{
						var kind = fb.ReturnType switch { ScalarFunctionReturnType => "FN", SelectFunctionReturnType => "IF", TableValuedFunctionReturnType => "TF", _ => throw new NotSupported("function return type") };
						StoreRoutine(fb, fb.Name, kind);
						return true;
					}
				case CreateTypeTableStatement ctt:
					{
						var key = RoutineKey(ctt.Name);
						if (RoutineDefinition(key) != null) throw new SqlError(219, $"The type '{ctt.Name.BaseIdentifier.Value}' already exists, or you do not have permission to create it.");
						StoreRoutine(ctt, ctt.Name, "TT");
						return true;
					}
				case DropTypeStatement dty:
					Query("DELETE FROM __mx_routines WHERE name = @__g_arg0 AND kind = 'TT'", null, false, RoutineKey(dty.Name));
					return true;
				case CreateTriggerStatement: case AlterTriggerStatement: case CreateOrAlterTriggerStatement: throw new NotSupported("CREATE TRIGGER");
			}
			return false;
		}

		/// <summary>A temp table made from a user table type (CREATE TYPE ... AS TABLE) for a table variable or parameter.</summary>
		public string CreateTableOfType(string typeName, string variable)
		{
			var (schema, name) = ParseObjectName(typeName);
			var def = RoutineDefinition(schema + "." + name);
			if (def == null || def.Value.kind != "TT") throw new SqlError(2715, $"Column, parameter, or variable {variable}: Cannot find data type {typeName}.");
			var ctt = (CreateTypeTableStatement)ParseRoutine(def.Value.definition);
			var table = variable + "#" + (++TableVarCounter);
			CreateTable(ctt.Definition, table, true, new Rewriter(this, ctt));
			return table;
		}

		/// <summary>IGNORE_DUP_KEY = ON: inserts of duplicate keys into the table are skipped (INSERT OR IGNORE).</summary>
		void IgnoreDupKey(string table, IList<IndexOption> options)
		{
			foreach (var o in options)
				if (o is IgnoreDupKeyIndexOption ig)
				{
					// The option is recorded for the whole table, not for the one index as on SQL
					// Server.
					if (ig.OptionState == OptionState.On) Query("INSERT OR IGNORE INTO __mx_ignoredup(tbl) VALUES (@__g_arg0)", null, false, table);
					else Query("DELETE FROM __mx_ignoredup WHERE tbl = @__g_arg0", null, false, table);
				}
		}

		bool IgnoresDuplicates(string table) => Query("SELECT 1 FROM __mx_ignoredup WHERE tbl = @__g_arg0", null, true, table).Rows.Count > 0;

		bool TableExists(string t) =>
			Query("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @__g_arg0 COLLATE NOCASE UNION ALL SELECT 1 FROM sqlite_temp_master WHERE type = 'table' AND name = @__g_arg0 COLLATE NOCASE", null, true, t).Rows.Count > 0;

		bool ViewExists(string t) => Query("SELECT 1 FROM sqlite_master WHERE type = 'view' AND name = @__g_arg0 COLLATE NOCASE", null, true, t).Rows.Count > 0;

		bool SchemaExists(string s) => s.Equals("dbo", StringComparison.OrdinalIgnoreCase) || Query("SELECT 1 FROM __mx_schemas WHERE name = @__g_arg0", null, true, s).Rows.Count > 0;

		// ---------------------------------------------------------------- tables

		public void CreateTable(TableDefinition def, string table, bool temp, Rewriter rw)
		{
			var identity = def.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
			var items = new List<string>();
			var after = new List<string>();
			foreach (var c in def.ColumnDefinitions)
				items.Add(ColumnSql(c, rw, identity, table, temp, after));
			foreach (var tc in def.TableConstraints)
			{
				// Only primary key and unique table constraints are kept. FOREIGN KEY and CHECK
				// constraints are dropped without error, while SQL Server enforces them.
				if (tc is UniqueConstraintDefinition u)
				{
					var cols = u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();
					if (identity != null && u.IsPrimaryKey && cols.Count == 1 && cols[0].Equals(identity.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase)) continue;
					var kind = u.IsPrimaryKey && identity == null ? "PRIMARY KEY" : "UNIQUE";
					var cname = u.ConstraintIdentifier != null ? "CONSTRAINT " + Q(u.ConstraintIdentifier.Value) + " " : "";
					items.Add($"{cname}{kind} ({string.Join(", ", cols.Select(Q))})");
				}
			}
			foreach (var ix in def.Indexes)
			{
				var cols = string.Join(", ", ix.Columns.Select(c => Q(c.Column.MultiPartIdentifier.Identifiers[^1].Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : "")));
				after.Add($"CREATE {(ix.Unique ? "UNIQUE " : "")}INDEX {(temp ? "temp." : "")}{Q(table + "." + ix.Name.Value)} ON {Q(table)} ({cols})");
			}
			var sql = $"CREATE {(temp ? "TEMP " : "")}TABLE {Q(table)} (\n  {string.Join(",\n  ", items)}\n)";
			Query(sql, Frame);
			Query("DELETE FROM __mx_identity WHERE tbl = @__g_arg0", null, false, table);
			if (identity != null)
			{
				var type = SqlType.Parse(rw.EmitRaw(identity.DataType)) ?? SqlType.Int;
				Query("INSERT INTO __mx_identity(tbl, col, type) VALUES (@__g_arg0, @__g_arg1, @__g_arg2)", null, false, table, identity.ColumnIdentifier.Value, type.ToString());
				// Only the seed is read and the identity increment is ignored, so values always
				// step by 1, unlike SQL Server.
				var seed = identity.IdentityOptions.IdentitySeed != null ? Convert.ToInt64(Scalar(identity.IdentityOptions.IdentitySeed)) : 1;
				if (seed != 1)
					Query($"INSERT INTO {(temp ? "temp." : "")}sqlite_sequence(name, seq) VALUES (@__g_arg0, @__g_arg1)", null, false, table, seed - 1);
			}
			foreach (var a in after) Query(a, Frame);
		}

		string ColumnSql(ColumnDefinition c, Rewriter rw, ColumnDefinition identity, string table, bool temp, List<string> after)
		{
			var name = c.ColumnIdentifier.Value;
			if (c.ComputedColumnExpression != null)
				return $"{Q(name)} GENERATED ALWAYS AS ({rw.Emit(c.ComputedColumnExpression)}) VIRTUAL";
			// The identity column always becomes the SQLite rowid primary key, whatever its
			// declared type, and a primary key declared on other columns becomes UNIQUE. On SQL
			// Server IDENTITY implies no key.
			if (ReferenceEquals(c, identity)) return $"{Q(name)} INTEGER PRIMARY KEY AUTOINCREMENT";
			var typeText = rw.EmitRaw(c.DataType);
			var t = SqlType.Parse(typeText) ?? throw new NotSupported("data type " + typeText);
			var sb = new StringBuilder(Q(name)).Append(' ').Append(SqlType.DeclText(typeText));
			if (t.IsNoCaseText) sb.Append(" COLLATE NOCASE");
			foreach (var con in c.Constraints)
			{
				switch (con)
				{
					case NullableConstraintDefinition n: if (!n.Nullable) sb.Append(" NOT NULL"); break;
					case UniqueConstraintDefinition u:
						sb.Append(u.IsPrimaryKey && identity == null ? " PRIMARY KEY" : " UNIQUE"); break;
					case DefaultConstraintDefinition d: sb.Append(" DEFAULT (").Append(rw.Emit(d.Expression)).Append(')'); break;
				}
			}
			if (c.DefaultConstraint != null) sb.Append(" DEFAULT (").Append(rw.Emit(c.DefaultConstraint.Expression)).Append(')');
			if (c.Index != null)
				after.Add($"CREATE {(c.Index.Unique ? "UNIQUE " : "")}INDEX {(temp ? "temp." : "")}{Q(table + "." + c.Index.Name.Value)} ON {Q(table)} ({Q(name)})");
			return sb.ToString();
		}

		void AlterAdd(AlterTableAddTableElementStatement add)
		{
			var rw = new Rewriter(this, add);
			var table = TableName(add.SchemaObjectName);
			foreach (var c in add.Definition.ColumnDefinitions)
			{
				if (c.IdentityOptions != null)
				{
					// The identity becomes the table's rowid: the table is rebuilt with it (existing rows are numbered).
					var col = c.ColumnIdentifier.Value;
					RebuildTable(table, items => items.Select(i => i.Contains("PRIMARY KEY (") ? i.Replace("PRIMARY KEY (", "UNIQUE (") : i.Replace(" PRIMARY KEY", " UNIQUE"))
						.Append($"{Q(col)} INTEGER PRIMARY KEY AUTOINCREMENT").ToList());
					var itype = SqlType.Parse(rw.EmitRaw(c.DataType)) ?? SqlType.Int;
					Query("DELETE FROM __mx_identity WHERE tbl = @__g_arg0", null, false, table);
					Query("INSERT INTO __mx_identity(tbl, col, type) VALUES (@__g_arg0, @__g_arg1, @__g_arg2)", null, false, table, col, itype.ToString());
					continue;
				}
				var def = ColumnSql(c, rw, null, table, false, new List<string>());
				var defaultExpr = c.DefaultConstraint?.Expression ?? c.Constraints.OfType<DefaultConstraintDefinition>().FirstOrDefault()?.Expression;
				bool unique = c.Constraints.OfType<UniqueConstraintDefinition>().Any();
				def = def.Replace(" PRIMARY KEY", "").Replace(" UNIQUE", "");
				// Existing rows always receive the default here: SQLite applies a constant default
				// to old rows, and the UPDATE fills them otherwise. SQL Server leaves them NULL
				// for a nullable column added without WITH VALUES.
				if (defaultExpr != null && !IsConstant(defaultExpr))
				{
					// SQLite adds columns only with constant defaults: add it plain, fill the rows, then write the default into the schema.
					var plain = ColumnSql(StripDefault(c), rw, null, table, false, new List<string>()).Replace(" NOT NULL", "").Replace(" PRIMARY KEY", "").Replace(" UNIQUE", "");
					Query($"ALTER TABLE {Q(table)} ADD COLUMN {plain}", Frame);
					Query($"UPDATE {Q(table)} SET {Q(c.ColumnIdentifier.Value)} = ({rw.Emit(defaultExpr)})", Frame);
					PatchColumn(table, c.ColumnIdentifier.Value, _ => def);
				}
				else Query($"ALTER TABLE {Q(table)} ADD COLUMN {def}", Frame);
				if (unique) Query($"CREATE UNIQUE INDEX {Q(table + ".UQ_" + c.ColumnIdentifier.Value)} ON {Q(table)} ({Q(c.ColumnIdentifier.Value)})", Frame);
			}
			foreach (var tc in add.Definition.TableConstraints)
			{
				switch (tc)
				{
					case UniqueConstraintDefinition u:
						{
							var cols = string.Join(", ", u.Columns.Select(x => Q(x.Column.MultiPartIdentifier.Identifiers[^1].Value)));
							var name = u.ConstraintIdentifier?.Value ?? ((u.IsPrimaryKey ? "PK_" : "UQ_") + table);
							var identityCol = Query("SELECT col FROM __mx_identity WHERE tbl = @__g_arg0", null, true, table).Rows.Select(r => (string)r[0]).FirstOrDefault();
							if (identityCol != null && u.Columns.Count == 1 && u.Columns[0].Column.MultiPartIdentifier.Identifiers[^1].Value.Equals(identityCol, StringComparison.OrdinalIgnoreCase)) break;
							Query($"CREATE UNIQUE INDEX {Q(table + "." + name)} ON {Q(table)} ({cols})", Frame);
							break;
						}
					case DefaultConstraintDefinition d:
						{
							var expr = rw.Emit(d.Expression);
							PatchColumn(table, d.Column.Value, item => RemoveDefault(item) + " DEFAULT (" + expr + ")");
							break;
						}
					// Foreign keys and check constraints added by ALTER TABLE are ignored, while
					// SQL Server creates and enforces them.
					case ForeignKeyConstraintDefinition: case CheckConstraintDefinition: break;
				}
			}
		}

		static ColumnDefinition StripDefault(ColumnDefinition c)
		{
			var copy = new ColumnDefinition { ColumnIdentifier = c.ColumnIdentifier, DataType = c.DataType };
			return copy;
		}

		static bool IsConstant(ScalarExpression e) => e switch
		{
			Literal => true,
			ParenthesisExpression p => IsConstant(p.Expression),
			UnaryExpression u => IsConstant(u.Expression),
			_ => false
		};

		static string RemoveDefault(string item)
		{
			var i = item.IndexOf(" DEFAULT (", StringComparison.Ordinal);
			if (i < 0) return item;
			int depth = 0, j = i + 9;
			for (; j < item.Length; j++)
			{
				if (item[j] == '(') depth++;
				else if (item[j] == ')') { depth--; if (depth == 0) break; }
				else if (item[j] == '\'') { j = item.IndexOf('\'', j + 1); }
			}
			return item.Substring(0, i) + item.Substring(Math.Min(item.Length, j + 1));
		}

		void AlterColumn(AlterTableAlterColumnStatement alt)
		{
			var rw = new Rewriter(this, alt);
			var table = TableName(alt.SchemaObjectName);
			var name = alt.ColumnIdentifier.Value;
			if (alt.DataType == null) return;
			var typeText = SqlType.DeclText(rw.EmitRaw(alt.DataType));
			var t = SqlType.Parse(typeText) ?? throw new NotSupported("data type " + typeText);
			bool? notNull = alt.AlterTableAlterColumnOption switch
			{
				AlterTableAlterColumnOption.Null => false,
				AlterTableAlterColumnOption.NotNull => true,
				_ => null
			};
			if (Query("SELECT 1 FROM __mx_identity WHERE tbl = @__g_arg0 AND col = @__g_arg1", null, true, table, name).Rows.Count > 0)
			{
				Query("UPDATE __mx_identity SET type = @__g_arg2 WHERE tbl = @__g_arg0 AND col = @__g_arg1", null, false, table, name, t.ToString());
				return;
			}
			// Only the stored schema text changes. Existing values are not converted to the new
			// type, and NOT NULL is not checked against rows that already hold NULL. SQL Server
			// converts the data and fails on values that do not fit.
			PatchColumn(table, name, item =>
			{
				var rest = item.Substring(item.IndexOf(' ', Q(name).Length) + 1);
				var tail = new List<string>();
				var d = item.IndexOf(" DEFAULT (", StringComparison.Ordinal);
				var def = d >= 0 ? item.Substring(d) : "";
				bool wasNotNull = item.Contains(" NOT NULL");
				if (notNull ?? wasNotNull) tail.Add("NOT NULL");
				return $"{Q(name)} {typeText}{(t.IsNoCaseText ? " COLLATE NOCASE" : "")}{(tail.Count > 0 ? " " + string.Join(" ", tail) : "")}{def}";
			});
		}

		void AlterDrop(AlterTableDropTableElementStatement drop)
		{
			var table = TableName(drop.SchemaObjectName);
			foreach (var e in drop.AlterTableDropTableElements)
			{
				var name = e.Name.Value;
				switch (e.TableElementType)
				{
					case TableElementType.Column:
						// Indexes on the dropped column are dropped with it. SQL Server refuses to
						// drop a column that an index or constraint depends on.
						foreach (var ix in Query("SELECT il.name FROM pragma_index_list(@__g_arg0) il JOIN pragma_index_info(il.name) ii WHERE ii.name = @__g_arg1 COLLATE NOCASE AND il.origin = 'c'", null, true, table, name).Rows)
							Query($"DROP INDEX IF EXISTS {Q((string)ix[0])}", Frame);
						if (Query("SELECT 1 FROM pragma_table_info(@__g_arg0) WHERE name = @__g_arg1 COLLATE NOCASE AND pk > 0", null, true, table, name).Rows.Count > 0)
						{
							// SQLite drops no key column in place: the table is rebuilt without it.
							RebuildTable(table, items => items.Where(i => !ItemIsColumn(i, name) && !(i.Contains("PRIMARY KEY (") && i.Contains(Q(name)))).ToList());
							Query("DELETE FROM __mx_identity WHERE tbl = @__g_arg0 AND col = @__g_arg1", null, false, table, name);
						}
						else Query($"ALTER TABLE {Q(table)} DROP COLUMN {Q(name)}", Frame);
						break;
					case TableElementType.Index:
					case TableElementType.Constraint:
					case TableElementType.NotSpecified:
						Query($"DROP INDEX IF EXISTS {Q(table + "." + name)}", Frame);
						var current = TableSql(table);
						if (current != null && current.Contains("CONSTRAINT " + Q(name) + " ", StringComparison.OrdinalIgnoreCase))
							RebuildTable(table, items => items.Where(i => !i.StartsWith("CONSTRAINT " + Q(name) + " ", StringComparison.OrdinalIgnoreCase)).ToList());
						break;
				}
			}
		}

		/// <summary>Edits one column's definition in the stored CREATE TABLE text (SQLite's writable schema).</summary>
		void PatchColumn(string table, string column, Func<string, string> edit)
		{
			var sql = Query("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @__g_arg0 COLLATE NOCASE", null, true, table).Rows.Select(r => (string)r[0]).FirstOrDefault()
				?? throw new SqlError(4902, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
			int open = sql.IndexOf('(');
			int close = sql.LastIndexOf(')');
			var body = sql.Substring(open + 1, close - open - 1);
			var items = SplitTopLevel(body);
			bool found = false;
			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i].Trim();
				var head = item.StartsWith("\"") ? item.Substring(1, item.IndexOf('"', 1) - 1) : item.Split(' ')[0].Trim('[', ']', '`');
				if (head.Equals(column, StringComparison.OrdinalIgnoreCase)) { items[i] = edit(item); found = true; }
				else items[i] = item;
			}
			if (!found) throw new SqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{column}' does not exist in table '{table}'.");
			var newSql = sql.Substring(0, open + 1) + "\n  " + string.Join(",\n  ", items) + "\n)";
			var version = (long)Query("PRAGMA schema_version", null).Rows[0][0];
			Query("PRAGMA writable_schema = ON", null);
			try
			{
				Query("UPDATE sqlite_master SET sql = @__g_arg1 WHERE type = 'table' AND name = @__g_arg0 COLLATE NOCASE", null, false, table, newSql);
				Query($"PRAGMA schema_version = {version + 1}", null);
			}
			finally { Query("PRAGMA writable_schema = OFF", null); }
		}

		string TableSql(string table) => Query("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @__g_arg0 COLLATE NOCASE", null, true, table).Rows.Select(r => (string)r[0]).FirstOrDefault();

		static bool ItemIsColumn(string item, string column)
		{
			item = item.Trim();
			var head = item.StartsWith("\"") ? item.Substring(1, item.IndexOf('"', 1) - 1) : item.Split(' ')[0];
			return head.Equals(column, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Rebuilds a table from its edited definition items, keeping the rows, indexes and identity counter.</summary>
		void RebuildTable(string table, Func<List<string>, List<string>> edit)
		{
			var sql = TableSql(table) ?? throw new SqlError(4902, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
			int open = sql.IndexOf('(');
			int close = sql.LastIndexOf(')');
			var items = edit(SplitTopLevel(sql.Substring(open + 1, close - open - 1)).Select(i => i.Trim()).ToList());
			var temp = table + "__rebuild";
			var oldCols = Query("SELECT name FROM pragma_table_info(@__g_arg0)", null, true, table).Rows.Select(r => (string)r[0]).ToList();
			var indexes = Query("SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @__g_arg0 COLLATE NOCASE AND sql IS NOT NULL", null, true, table).Rows.Select(r => (string)r[0]).ToList();
			var seq = Query("SELECT seq FROM sqlite_sequence WHERE name = @__g_arg0", null, true, table).Rows.Select(r => r[0]).FirstOrDefault();
			Query($"CREATE TABLE {Q(temp)} (\n  {string.Join(",\n  ", items)}\n)", Frame);
			var newCols = Query("SELECT name FROM pragma_table_info(@__g_arg0)", null, true, temp).Rows.Select(r => (string)r[0]).ToList();
			var common = string.Join(", ", newCols.Where(c => oldCols.Contains(c, StringComparer.OrdinalIgnoreCase)).Select(Q));
			if (common.Length > 0) Query($"INSERT INTO {Q(temp)} ({common}) SELECT {common} FROM {Q(table)}", Frame);
			Query($"DROP TABLE {Q(table)}", Frame);
			Query($"ALTER TABLE {Q(temp)} RENAME TO {Q(table)}", Frame);
			if (seq != null) Query("INSERT OR REPLACE INTO sqlite_sequence(name, seq) VALUES (@__g_arg0, @__g_arg1)", null, false, table, seq);
			foreach (var ix in indexes)
			{
				try { Query(ix, Frame); } catch (SqlError) { }
			}
		}

		static List<string> SplitTopLevel(string body)
		{
			var items = new List<string>();
			int depth = 0, start = 0;
			bool inString = false, inQuote = false;
			for (int i = 0; i < body.Length; i++)
			{
				var ch = body[i];
				if (inString) { if (ch == '\'') inString = false; continue; }
				if (inQuote) { if (ch == '"') inQuote = false; continue; }
				if (ch == '\'') inString = true;
				else if (ch == '"') inQuote = true;
				else if (ch == '(') depth++;
				else if (ch == ')') depth--;
				else if (ch == ',' && depth == 0) { items.Add(body.Substring(start, i - start)); start = i + 1; }
			}
			items.Add(body.Substring(start));
			return items;
		}

		// ---------------------------------------------------------------- views and routines

		void CreateView(ViewStatementBody vb)
		{
			var rw = new Rewriter(this, vb);
			var name = TableName(vb.SchemaObjectName);
			var sel = vb.SelectStatement;
			rw.TopQuery = FirstSpec(sel.QueryExpression);
			var query = (sel.WithCtesAndXmlNamespaces != null ? rw.Emit(sel.WithCtesAndXmlNamespaces) + " " : "") + rw.Emit(sel.QueryExpression);
			var cols = vb.Columns.Count > 0 ? "(" + string.Join(", ", vb.Columns.Select(c => Q(c.Value))) + ")" : "";
			if (vb is CreateViewStatement && ViewExists(name)) throw new SqlError(2714, $"There is already an object named '{vb.SchemaObjectName.BaseIdentifier.Value}' in the database.");
			// An ALTER VIEW of a view that does not exist creates it here, while SQL Server raises
			// an invalid object name error.
			Query($"DROP VIEW IF EXISTS {Q(name)}", Frame);
			Query($"CREATE VIEW {Q(name)}{cols} AS {query}", Frame);
			// As on SQL Server, the objects and columns a view reads must exist when it is made, and its column names be unique.
			try
			{
				Query($"SELECT * FROM {Q(name)} LIMIT 0", Frame);
				var names = Query("SELECT name FROM pragma_table_info(@__g_arg0)", null, true, name).Rows.Select(r => (string)r[0]).ToList();
				var twice = names.GroupBy(n => Regex.Replace(n, @":\d+$", ""), StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
				if (twice != null)
					throw new SqlError(4506, $"Column names in each view or function must be unique. Column name '{twice.Key}' in view or function '{vb.SchemaObjectName.BaseIdentifier.Value}' is specified more than once.");
			}
			catch (SqlError)
			{
				Query($"DROP VIEW IF EXISTS {Q(name)}", Frame);
				throw;
			}
			// OBJECT_DEFINITION and sys.sql_modules give the view's T-SQL as it was written, as on SQL Server.
			var tokens = vb.ScriptTokenStream;
			var text = string.Concat(Enumerable.Range(vb.FirstTokenIndex, vb.LastTokenIndex - vb.FirstTokenIndex + 1).Select(i => tokens[i].Text));
			Query("INSERT OR REPLACE INTO __mx_viewtext(name, definition) VALUES (@__g_arg0, @__g_arg1)", null, false, name, text);
		}

		static string RoutineKey(SchemaObjectName son) => (son.SchemaIdentifier?.Value ?? "dbo") + "." + son.BaseIdentifier.Value;

		void StoreRoutine(TSqlStatement st, SchemaObjectName son, string kind)
		{
			var key = RoutineKey(son);
			var tokens = st.ScriptTokenStream;
			var text = string.Concat(Enumerable.Range(st.FirstTokenIndex, st.LastTokenIndex - st.FirstTokenIndex + 1).Select(i => tokens[i].Text));
			bool exists = RoutineDefinition(key) != null;
			if (exists && (st is CreateProcedureStatement || st is CreateFunctionStatement))
				throw new SqlError(2714, $"There is already an object named '{son.BaseIdentifier.Value}' in the database.");
			if (!exists && (st is AlterProcedureStatement || st is AlterFunctionStatement))
				throw new SqlError(208, $"Invalid object name '{son.BaseIdentifier.Value}'.");
			// Parse once now so a broken body fails at CREATE, as on SQL Server.
			Query("INSERT OR REPLACE INTO __mx_routines(name, kind, definition, created) VALUES (@__g_arg0, @__g_arg1, @__g_arg2, @__g_arg3)", null, false,
				key, kind, text, Values.FormatDate(DateTime.Now));
		}

		void DropRoutines(IList<SchemaObjectName> objects, bool ifExists, string what)
		{
			foreach (var o in objects)
			{
				var key = RoutineKey(o);
				if (RoutineDefinition(key) == null)
				{
					if (ifExists) continue;
					throw new SqlError(3701, $"Cannot drop the {what} '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.", 11);
				}
				Query("DELETE FROM __mx_routines WHERE name = @__g_arg0", null, false, key);
			}
		}

		(string kind, string definition)? RoutineDefinition(string key)
		{
			var r = Query("SELECT kind, definition FROM __mx_routines WHERE name = @__g_arg0", null, true, key);
			if (r.Rows.Count == 0) return null;
			return ((string)r.Rows[0][0], (string)r.Rows[0][1]);
		}

		static TSqlStatement ParseRoutine(string definition)
		{
			var script = Parse(definition);
			return script.Batches.SelectMany(b => b.Statements).FirstOrDefault();
		}

		public bool FunctionReturnsXml(string name)
		{
			var (schema, fname) = ParseObjectName(name);
			var def = RoutineDefinition(schema + "." + fname);
			if (def == null || def.Value.kind != "FN") return false;
			var body = ParseRoutine(def.Value.definition) as FunctionStatementBody;
			return body?.ReturnType is ScalarFunctionReturnType sr && sr.DataType is XmlDataTypeReference;
		}

		/// <summary>Output column names of a table-valued function.</summary>
		public List<string> FunctionColumns(SchemaObjectName son)
		{
			var def = RoutineDefinition(RoutineKey(son));
			if (def == null) throw new SqlError(208, $"Invalid object name '{son.BaseIdentifier.Value}'.");
			var body = ParseRoutine(def.Value.definition) as FunctionStatementBody;
			if (body?.ReturnType is SelectFunctionReturnType sfr) return Rewriter.ColumnNames(FirstSpec(sfr.SelectStatement.QueryExpression));
			if (body?.ReturnType is TableValuedFunctionReturnType tvf) return tvf.DeclareTableVariableBody.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value).ToList();
			return null;
		}

		/// <summary>An inline table-valued function referenced in FROM: its query with the arguments in place of the parameters.</summary>
		public bool TryInlineFunction(SchemaObjectName son, IList<ScalarExpression> args, Rewriter caller, out string sql)
		{
			sql = null;
			var def = RoutineDefinition(RoutineKey(son));
			if (def == null) throw new SqlError(208, $"Invalid object name '{son.BaseIdentifier.Value}'.");
			var body = ParseRoutine(def.Value.definition) as FunctionStatementBody;
			if (body == null) return false;
			if (body.ReturnType is SelectFunctionReturnType sfr)
			{
				var rw = new Rewriter(this, sfr.SelectStatement) { VariableSubstitutes = new Dictionary<string, string>() };
				for (int i = 0; i < body.Parameters.Count; i++)
					rw.VariableSubstitutes[body.Parameters[i].VariableName.Value.ToLowerInvariant()] = i < args.Count ? caller.Emit(args[i]) : "NULL";
				var sel = sfr.SelectStatement;
				sql = (sel.WithCtesAndXmlNamespaces != null ? rw.Emit(sel.WithCtesAndXmlNamespaces) + " " : "") + rw.Emit(sel.QueryExpression);
				return true;
			}
			if (body.ReturnType is TableValuedFunctionReturnType tvf)
			{
				// Multi-statement function: run now with the argument values, into a temp table.
				var values = args.Select(Scalar).ToArray();
				var frame = new Frame { ProcName = son.BaseIdentifier.Value };
				for (int i = 0; i < body.Parameters.Count; i++)
				{
					var p = body.Parameters[i];
					var prw = new Rewriter(this, p);
					var type = SqlType.Parse(prw.EmitRaw(p.DataType));
					frame.Vars[p.VariableName.Value] = new Variable { Type = type, Value = Values.Coerce(i < values.Length ? values[i] : null, type) };
				}
				var table = "__tvf" + (++TableVarCounter);
				var saved = Frame;
				Frame = frame;
				Depth++;
				try
				{
					CreateTable(tvf.DeclareTableVariableBody.Definition, table, true, new Rewriter(this, tvf.DeclareTableVariableBody));
					frame.TableVars[tvf.DeclareTableVariableBody.VariableName.Value] = table;
					RunList(body.StatementList, CurrentSink ?? new CollectingSink(null));
				}
				finally { Depth--; Frame = saved; }
				sql = "SELECT * FROM " + Q(table);
				return true;
			}
			return false;
		}

		/// <summary>The text a DEFAULT argument of a scalar user function is passed as (through SQLite).</summary>
		public const string DefaultArgument = "\u0002default";

		/// <summary>Calls a scalar user function (from SQLite, through tsql_udf).</summary>
		public object CallScalarFunction(string name, object[] args)
		{
			var (schema, fname) = ParseObjectName(name);
			var def = RoutineDefinition(schema + "." + fname);
			if (def == null || def.Value.kind != "FN") throw new SqlError(4121, $"Cannot find either column \"{schema}\" or the user-defined function or aggregate \"{name}\", or the name is ambiguous.");
			var body = (FunctionStatementBody)ParseRoutine(def.Value.definition);
			var frame = new Frame { ProcName = fname };
			for (int i = 0; i < body.Parameters.Count; i++)
			{
				var p = body.Parameters[i];
				var rw = new Rewriter(this, p);
				var type = SqlType.Parse(rw.EmitRaw(p.DataType));
				if (type == null && i < args.Length && args[i] is string tref && tref.StartsWith("\u0001"))
				{
					frame.TableVars[p.VariableName.Value] = tref.Substring(1);
					frame.Borrowed.Add(p.VariableName.Value);
					continue;
				}
				// Arguments beyond those passed become NULL. SQL Server rejects a call with too
				// few arguments and requires DEFAULT for each omitted one.
				object value = i < args.Length ? args[i] : null;
				if (value is string d && d == DefaultArgument)
				{
					if (p.Value == null) throw new SqlError(201, $"Procedure or function '{fname}' expects parameter '{p.VariableName.Value}', which was not supplied.");
					value = Scalar(p.Value);
				}
				frame.Vars[p.VariableName.Value] = new Variable { Type = type, Value = Values.Coerce(value, type) };
			}
			var saved = Frame;
			Frame = frame;
			Depth++;
			if (Depth > 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
			try
			{
				RunList(body.StatementList, CurrentSink ?? new CollectingSink(null));
				var rt = (ScalarFunctionReturnType)body.ReturnType;
				var type = SqlType.Parse(new Rewriter(this, rt).EmitRaw(rt.DataType));
				return Values.Coerce(frame.FunctionResult, type);
			}
			finally { Depth--; DropTableVariables(frame); Frame = saved; }
		}
	}
}
