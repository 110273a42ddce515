// Stand-in for SQL Server: runs T-SQL statements (queries and DML rewritten for SQLite, the procedural part here).
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Engine
{
	public sealed class CallArgument
	{
		public string Name;
		public object Value;
		public bool Output;
		public SqlType Type;
		public VariableReference Target;
	}

	public sealed partial class Session
	{
		Flow RunList(StatementList list, IResultSink sink) => list == null ? Flow.Normal : RunList(list.Statements, sink);

		Flow RunList(IList<TSqlStatement> statements, IResultSink sink)
		{
			foreach (var st in statements)
			{
				var flow = Run(st, sink);
				if (flow != Flow.Normal) return flow;
			}
			return Flow.Normal;
		}

		Flow Run(TSqlStatement st, IResultSink sink)
		{
			try
			{
				var flow = RunStatement(st, sink);
				if (st is not IfStatement && st is not BeginEndBlockStatement && st is not TryCatchStatement && st is not WhileStatement && st is not PrintStatement)
					LastError = 0;
				return flow;
			}
			catch (SqlError e)
			{
				if (e.LineNumber == 0) e.LineNumber = st.StartLine;
				if (string.IsNullOrEmpty(e.Procedure)) e.Procedure = Frame.ProcName;
				LastError = e.Number;
				// SET XACT_ABORT ON: an error outside TRY rolls the whole transaction back.
				if (XactAbort && TryDepth == 0 && TranCount > 0 && !e.Data.Contains("aborted"))
				{
					e.Data["aborted"] = true;
					// Inside TRY the transaction is left open and committable here. Under
					// XACT_ABORT, SQL Server dooms it, so the CATCH block can only roll it back.
					try { RollbackTransaction(null, CurrentSink); } catch (SqlError) { }
				}
				throw;
			}
		}

		Flow RunStatement(TSqlStatement st, IResultSink sink)
		{
			switch (st)
			{
				case SelectStatement sel: Select(sel, sink); return Flow.Normal;
				case InsertStatement ins: Insert(ins, sink); return Flow.Normal;
				case UpdateStatement upd: Update(upd, sink); return Flow.Normal;
				case DeleteStatement del: Delete(del, sink); return Flow.Normal;
				case MergeStatement merge: Merge(merge, sink); return Flow.Normal;
				case DeclareVariableStatement dv:
					foreach (var d in dv.Declarations)
					{
						var rw = new Rewriter(this, d);
						var type = SqlType.Parse(rw.EmitRaw(d.DataType));
						if (type == null)
						{
							Frame.TableVars[d.VariableName.Value] = CreateTableOfType(rw.EmitRaw(d.DataType), d.VariableName.Value);
							continue;
						}
						Frame.Vars[d.VariableName.Value] = new Variable { Type = type, Value = d.Value != null ? Values.Coerce(Scalar(d.Value), type) : null };
					}
					return Flow.Normal;
				case DeclareTableVariableStatement dt:
					{
						var name = dt.Body.VariableName.Value;
						var table = name + "#" + (++TableVarCounter);
						CreateTable(dt.Body.Definition, table, true, new Rewriter(this, dt));
						Frame.TableVars[name] = table;
						return Flow.Normal;
					}
				case SetVariableStatement sv: SetVariable(sv); return Flow.Normal;
				case DeclareCursorStatement dc:
					if (dc.CursorDefinition.Select == null) throw new NotSupported("cursor without SELECT");
					Cursors[dc.Name.Value] = new Cursor { Select = dc.CursorDefinition.Select };
					return Flow.Normal;
				case OpenCursorStatement oc:
					{
						var c = FindCursor(oc.Cursor);
						var sel = c.Select;
						var rw = new Rewriter(this, sel);
						var sql = (sel.WithCtesAndXmlNamespaces != null ? rw.Emit(sel.WithCtesAndXmlNamespaces) + " " : "") + rw.Emit(sel.QueryExpression);
						// The rows are read once at OPEN, so the cursor sees no later changes, as
						// a STATIC cursor would. A SQL Server cursor declared without options is
						// dynamic and can see such changes.
						c.Rows = Query(sql, Frame).Rows;
						c.Position = 0;
						return Flow.Normal;
					}
				case FetchCursorStatement fc:
					{
						var c = FindCursor(fc.Cursor);
						if (c.Rows == null) throw new SqlError(16917, "Cursor is not open.");
						var orientation = fc.FetchType?.Orientation ?? FetchOrientation.Next;
						// Only NEXT, PRIOR, FIRST and LAST are served here. SQL Server also takes
						// FETCH ABSOLUTE n and RELATIVE n, which this stub rejects.
						int index = orientation switch
						{
							FetchOrientation.Next or FetchOrientation.None => c.Position,
							FetchOrientation.First => 0,
							FetchOrientation.Last => c.Rows.Count - 1,
							FetchOrientation.Prior => c.Position - 2,
							_ => throw new NotSupported("FETCH " + orientation)
						};
						if (index < 0 || index >= c.Rows.Count) { FetchStatus = -1; c.Position = Math.Clamp(index + 1, 0, c.Rows.Count); return Flow.Normal; }
						c.Position = index + 1;
						FetchStatus = 0;
						var row = c.Rows[index];
						if (fc.IntoVariables.Count > 0)
						{
							for (int i = 0; i < fc.IntoVariables.Count && i < row.Length; i++) Assign(fc.IntoVariables[i].Name, row[i]);
						}
						else
						{
							// A FETCH without INTO sends its one row under the names __col0,
							// __col1 and so on here. SQL Server names the columns as the cursor's
							// SELECT does.
							var r = new QueryResult { Names = Enumerable.Range(0, row.Length).Select(i => "__col" + i).ToArray(), DeclTypes = new string[row.Length], Tables = new string[row.Length], Origins = new string[row.Length] };
							r.Rows.Add(row);
							SendRows(r, null, sink);
						}
						return Flow.Normal;
					}
				case CloseCursorStatement cc: FindCursor(cc.Cursor).Rows = null; return Flow.Normal;
				case DeallocateCursorStatement dc2: Cursors.Remove(dc2.Cursor.Name.Value); return Flow.Normal;
				case PredicateSetStatement ps:
					// Only NOCOUNT, FMTONLY and XACT_ABORT take effect here. Other options in the
					// same SET, such as ANSI_NULLS or ARITHABORT, are accepted and ignored.
					if ((ps.Options & SetOptions.NoCount) != 0) NoCount = ps.IsOn;
					if ((ps.Options & SetOptions.FmtOnly) != 0) FmtOnly = ps.IsOn;
					if ((ps.Options & SetOptions.XactAbort) != 0) XactAbort = ps.IsOn;
					return Flow.Normal;
				case InsertBulkStatement ib:
					{
						// SqlBulkCopy announces the target and its columns; the rows follow in a bulk load message.
						BulkTable = TableName(ib.To);
						BulkColumns = ib.ColumnDefinitions.Select(c => c.Column.ColumnIdentifier.Value).ToList();
						return Flow.Normal;
					}
				case SetIdentityInsertStatement sii:
					{
						var t = TableName(sii.Table);
						if (sii.IsOn) IdentityInsert.Add(t); else IdentityInsert.Remove(t);
						return Flow.Normal;
					}
				// These SET statements change nothing here, unlike on SQL Server. SET ROWCOUNT
				// does not limit rows, SET TEXTSIZE does not cut text, and SET TRANSACTION
				// ISOLATION LEVEL has no effect.
				case SetOnOffStatement: case SetTransactionIsolationLevelStatement: case SetErrorLevelStatement:
				case SetCommandStatement: case SetRowCountStatement: case SetTextSizeStatement:
					return Flow.Normal;
				case IfStatement ifs:
					if (Predicate(ifs.Predicate)) return Run(ifs.ThenStatement, sink);
					return ifs.ElseStatement != null ? Run(ifs.ElseStatement, sink) : Flow.Normal;
				case WhileStatement ws:
					while (Predicate(ws.Predicate))
					{
						var flow = Run(ws.Statement, sink);
						if (flow == Flow.Break) break;
						if (flow == Flow.Return) return flow;
					}
					return Flow.Normal;
				case BreakStatement: return Flow.Break;
				case ContinueStatement: return Flow.Continue;
				case BeginEndBlockStatement be: return RunList(be.StatementList, sink);
				case TryCatchStatement tc:
					{
						try
						{
							TryDepth++;
							try { return RunList(tc.TryStatements, sink); }
							finally { TryDepth--; }
						}
						catch (SqlError e)
						{
							var saved = CaughtError;
							CaughtError = e;
							try { return RunList(tc.CatchStatements, sink); }
							finally { CaughtError = saved; }
						}
					}
				case ReturnStatement rs:
					if (rs.Expression != null)
					{
						var v = Scalar(rs.Expression);
						Frame.FunctionResult = v;
						if (v is long l) Frame.ReturnValue = (int)l;
						else if (v is double d) Frame.ReturnValue = (int)d;
					}
					return Flow.Return;
				case RaiseErrorStatement re: RaiseError(re, sink); return Flow.Normal;
				case ThrowStatement th:
					if (th.ErrorNumber == null)
					{
						if (CaughtError == null) throw new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.", 15);
						throw CaughtError;
					}
					// Any error number is taken here. SQL Server requires THROW error numbers of
					// 50000 or more.
					throw new SqlError(Convert.ToInt32(Scalar(th.ErrorNumber)), Convert.ToString(Scalar(th.Message), CultureInfo.InvariantCulture), 16, (byte)Convert.ToInt32(Scalar(th.State)));
				// The message goes out whole here. SQL Server cuts a PRINT message to 8,000 bytes
				// (4,000 Unicode characters).
				case PrintStatement pr: sink.Info(Convert.ToString(Values.Coerce(Scalar(pr.Expression), SqlType.NVarCharMax), CultureInfo.InvariantCulture) ?? ""); return Flow.Normal;
				case ExecuteStatement ex: Execute(ex.ExecuteSpecification, sink); return Flow.Normal;
				// Any name given to BEGIN TRANSACTION is not passed on here. SQL Server keeps the
				// name of the outermost transaction.
				case BeginTransactionStatement: BeginTransaction(null, sink); return Flow.Normal;
				case CommitTransactionStatement: CommitTransaction(sink); return Flow.Normal;
				case RollbackTransactionStatement rb: RollbackTransaction(TransactionName(rb.Name), sink); return Flow.Normal;
				case SaveTransactionStatement sv: SaveTransaction(TransactionName(sv.Name)); return Flow.Normal;
				case WaitForStatement wf:
					{
						var v = Convert.ToString(Scalar(wf.Parameter), CultureInfo.InvariantCulture);
						// Only WAITFOR DELAY waits here, and for at most 30 seconds. SQL Server
						// waits the whole delay. WAITFOR TIME, which on SQL Server waits until a
						// clock time, returns at once here.
						if (wf.WaitForOption == WaitForOption.Delay && TimeSpan.TryParse(v, CultureInfo.InvariantCulture, out var ts)) Thread.Sleep(ts > TimeSpan.FromSeconds(30) ? TimeSpan.FromSeconds(30) : ts);
						return Flow.Normal;
					}
				case UseStatement use:
					Open(use.DatabaseName.Value);
					return Flow.Normal;
				// Security, statistics, index and database statements are accepted with no effect
				// here, unlike on SQL Server. No permission, user, login or role is recorded, and
				// DBCC, CHECKPOINT and ALTER INDEX do nothing.
				case GrantStatement: case DenyStatement: case RevokeStatement: case CreateUserStatement: case CreateLoginStatement: case CreateRoleStatement:
				case AlterRoleStatement: case AlterDatabaseStatement: case AlterUserStatement: case CheckpointStatement: case DbccStatement:
				case AlterAuthorizationStatement: case UpdateStatisticsStatement: case CreateStatisticsStatement: case AlterIndexStatement:
					return Flow.Normal;
				case CreateDatabaseStatement cd:
					{
						// A database is a file, made on first use.
						var s = new Session(Server, cd.DatabaseName.Value, Spid);
						s.Dispose();
						return Flow.Normal;
					}
			}
			if (RunDdl(st, sink)) return Flow.Normal;
			throw new NotSupported(StatementName(st));
		}

		static string StatementName(TSqlStatement st)
		{
			var n = st.GetType().Name.Replace("Statement", "");
			var sb = new StringBuilder();
			foreach (var c in n)
			{
				if (char.IsUpper(c) && sb.Length > 0) sb.Append(' ');
				sb.Append(char.ToUpperInvariant(c));
			}
			return sb.ToString();
		}

		Cursor FindCursor(CursorId id)
		{
			if (id.Name.ValueExpression != null) throw new NotSupported("cursor variables");
			if (!Cursors.TryGetValue(id.Name.Value, out var c)) throw new SqlError(16916, $"A cursor with the name '{id.Name.Value}' does not exist.");
			return c;
		}

		string TransactionName(IdentifierOrValueExpression name)
		{
			if (name == null) return null;
			if (name.ValueExpression is VariableReference vr) return Convert.ToString(ParameterValue(vr.Name, Frame));
			return name.Value;
		}

		// ---------------------------------------------------------------- expressions

		public object Scalar(ScalarExpression e)
		{
			if (e == null) return null;
			var rw = new Rewriter(this, e);
			var r = Query("SELECT " + rw.Emit(e), Frame);
			return r.Rows.Count > 0 ? r.Rows[0][0] : null;
		}

		bool Predicate(BooleanExpression e)
		{
			var rw = new Rewriter(this, e);
			var r = Query("SELECT CASE WHEN " + rw.EmitCondition(e) + " THEN 1 ELSE 0 END", Frame);
			return r.Rows.Count > 0 && r.Rows[0][0] is long l && l == 1;
		}

		void Assign(string name, object value)
		{
			if (!Frame.Vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
			v.Value = Values.Coerce(value, v.Type);
		}

		void SetVariable(SetVariableStatement sv)
		{
			if (sv.Expression == null) throw new NotSupported("SET @variable with cursor or method");
			var name = sv.Variable.Name;
			if (!Frame.Vars.ContainsKey(name)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
			var rw = new Rewriter(this, sv.Expression);
			var expr = rw.Emit(sv.Expression);
			var v = name.ToLowerInvariant();
			expr = sv.AssignmentKind switch
			{
				AssignmentKind.Equals => expr,
				AssignmentKind.AddEquals => $"tsql_add({v}, {expr})",
				AssignmentKind.SubtractEquals => $"tsql_sub({v}, {expr})",
				AssignmentKind.MultiplyEquals => $"({v}) * ({expr})",
				AssignmentKind.DivideEquals => $"({v}) / ({expr})",
				AssignmentKind.ModEquals => $"({v}) % ({expr})",
				AssignmentKind.BitwiseAndEquals => $"({v}) & ({expr})",
				AssignmentKind.BitwiseOrEquals => $"({v}) | ({expr})",
				_ => throw new NotSupported("assignment " + sv.AssignmentKind)
			};
			var r = Query("SELECT " + expr, Frame);
			Assign(name, r.Rows[0][0]);
		}

		void RaiseError(RaiseErrorStatement re, IResultSink sink)
		{
			var first = Scalar(re.FirstParameter);
			var severity = Convert.ToInt32(Scalar(re.SecondParameter));
			var state = Convert.ToInt32(Scalar(re.ThirdParameter));
			string message;
			int number = 50000;
			// A message number is not looked up here: the text is just "Error" and the number, and
			// the extra arguments are dropped. SQL Server takes the text from sys.messages and
			// fills in the arguments.
			if (first is long id) { number = (int)id; message = $"Error {id}"; }
			else message = Format(Convert.ToString(first, CultureInfo.InvariantCulture) ?? "", re.OptionalParameters.Select(Scalar).ToList());
			if (severity <= 10) { sink.Info(message, number, (byte)severity); return; }
			// Severities above 18 need no WITH LOG here, and a severity of 20 or more does not end
			// the connection, as both would on SQL Server.
			throw new SqlError(number, message, (byte)Math.Min(severity, 25), (byte)Math.Max(0, state));
		}

		/// <summary>printf-style formatting of RAISERROR and FORMATMESSAGE.</summary>
		public static string Format(string format, IList<object> args)
		{
			var sb = new StringBuilder();
			int a = 0;
			for (int i = 0; i < format.Length; i++)
			{
				if (format[i] != '%' || i + 1 >= format.Length) { sb.Append(format[i]); continue; }
				if (format[i + 1] == '%') { sb.Append('%'); i++; continue; }
				int j = i + 1;
				while (j < format.Length && "-+ #0123456789.*lhI".IndexOf(format[j]) >= 0) j++;
				if (j >= format.Length) { sb.Append(format, i, format.Length - i); break; }
				var arg = a < args.Count ? args[a++] : null;
				// Each placeholder prints its argument with the invariant culture and ignores
				// width, precision and flags here. So %x gives decimal digits and %5d gives no
				// padding, while SQL Server's RAISERROR formats these as printf does.
				sb.Append(arg == null ? "(null)" : Convert.ToString(arg, CultureInfo.InvariantCulture));
				i = j;
			}
			return sb.ToString();
		}

		// ---------------------------------------------------------------- SELECT

		static QuerySpecification FirstSpec(QueryExpression q) => q switch
		{
			QuerySpecification qs => qs,
			BinaryQueryExpression b => FirstSpec(b.FirstQueryExpression),
			QueryParenthesisExpression p => FirstSpec(p.QueryExpression),
			_ => null
		};

		void Select(SelectStatement sel, IResultSink sink)
		{
			var rw = new Rewriter(this, sel);
			var spec = FirstSpec(sel.QueryExpression);
			rw.TopQuery = spec;
			var sql = (sel.WithCtesAndXmlNamespaces != null ? rw.Emit(sel.WithCtesAndXmlNamespaces) + " " : "") + rw.Emit(sel.QueryExpression);
			if (spec != null && spec.SelectElements.Any(e => e is SelectSetVariable))
			{
				if (sel.QueryExpression is not QuerySpecification) throw new NotSupported("SELECT @variable = ... with UNION");
				AssignFromSelect(spec, sql, rw);
				return;
			}
			if (sel.Into != null)
			{
				var r0 = Query(sql, Frame);
				var cols = Describe(r0, rw);
				var table = TableName(sel.Into);
				bool temp = table.StartsWith("#");
				var defs = cols.Select(c => Rewriter.Quote(c.Name) + " " + c.Type.Decl() + (c.Type.IsNoCaseText ? " COLLATE NOCASE" : ""));
				Query($"CREATE {(temp ? "TEMP " : "")}TABLE {Rewriter.Quote(table)} ({string.Join(", ", defs)})", Frame);
				if (temp && Depth > 0) Frame.OwnedTemp.Add(table);
				InsertRows(table, cols.Select(c => c.Name).ToList(), r0.Rows);
				RowCount = r0.Rows.Count;
				sink.Done(0xC1, NoCount ? null : r0.Rows.Count);
				return;
			}
			if (FmtOnly)
			{
				var empty = DescribeOnly(sql);
				SendRows(empty, rw, sink);
				return;
			}
			var r = Query(sql, Frame);
			SendRows(r, rw, sink);
		}

		QueryResult DescribeOnly(string sql) => Query("SELECT * FROM (" + sql + ") LIMIT 0", Frame);

		/// <summary>Rows of a bulk load (SqlBulkCopy) into the table the last INSERT BULK named.</summary>
		public long BulkLoad(List<object[]> rows)
		{
			if (BulkTable == null) throw new SqlError(4807, "The bulk load has no INSERT BULK before it.");
			InsertRows(BulkTable, BulkColumns, rows);
			BulkTable = null;
			return rows.Count;
		}

		void AssignFromSelect(QuerySpecification spec, string sql, Rewriter rw)
		{
			var sets = spec.SelectElements.Select((e, i) => (e, i)).Where(x => x.e is SelectSetVariable).Select(x => ((SelectSetVariable)x.e, x.i)).ToList();
			bool selfReferencing = sets.Any(s => s.Item1.AssignmentKind != AssignmentKind.Equals || References(s.Item1.Expression, s.Item1.Variable.Name));
			if (selfReferencing && spec.FromClause != null)
			{
				// SELECT @s = @s + x FROM ...: evaluated row by row, as SQL Server does.
				AssignRowByRow(spec, sets);
				return;
			}
			var r = Query(sql, Frame);
			RowCount = r.Rows.Count;
			if (r.Rows.Count == 0) return;
			var last = r.Rows[^1];
			foreach (var (sv, i) in sets) Assign(sv.Variable.Name, last[i]);
		}

		static bool References(TSqlFragment f, string variable)
		{
			var finder = new VariableFinder(variable);
			f.Accept(finder);
			return finder.Found;
		}

		static bool ReadsPseudo(TSqlFragment f, string pseudo)
		{
			var finder = new PseudoFinder { Name = pseudo };
			f.Accept(finder);
			return finder.Found;
		}

		sealed class PseudoFinder : TSqlFragmentVisitor
		{
			public string Name;
			public bool Found;
			public override void Visit(ColumnReferenceExpression node)
			{
				var ids = node.MultiPartIdentifier?.Identifiers;
				if (ids != null && ids.Count == 2 && ids[0].Value.Equals(Name, StringComparison.OrdinalIgnoreCase)) Found = true;
			}
			public override void Visit(SelectStarExpression node)
			{
				if (node.Qualifier?.Identifiers.Count == 1 && node.Qualifier.Identifiers[0].Value.Equals(Name, StringComparison.OrdinalIgnoreCase)) Found = true;
			}
		}

		sealed class VariableFinder : TSqlFragmentVisitor
		{
			readonly string Name;
			public bool Found;
			public VariableFinder(string name) { Name = name; }
			public override void Visit(VariableReference node) { if (string.Equals(node.Name, Name, StringComparison.OrdinalIgnoreCase)) Found = true; }
		}

		void AssignRowByRow(QuerySpecification spec, List<(SelectSetVariable sv, int i)> sets)
		{
			// Fetch the rows with their rowids, then evaluate each assignment against one row at a time.
			var rw = new Rewriter(this, spec);
			var from = rw.Emit(spec.FromClause);
			var where = spec.WhereClause != null ? " " + rw.Emit(spec.WhereClause) : "";
			var order = spec.OrderByClause != null ? " " + rw.Emit(spec.OrderByClause) : "";
			var limit = spec.TopRowFilter != null ? " LIMIT " + rw.Emit(spec.TopRowFilter.Expression) : "";
			// Each row is numbered; assignments then run against "row n" through a window over the same query.
			var count = Query($"SELECT count(*) FROM (SELECT 1 {from}{where}{limit})", Frame);
			long n = (long)count.Rows[0][0];
			RowCount = n;
			for (long k = 0; k < n; k++)
			{
				foreach (var (sv, i) in sets)
				{
					var erw = new Rewriter(this, sv.Expression);
					var expr = erw.Emit(sv.Expression);
					if (sv.AssignmentKind == AssignmentKind.AddEquals) expr = $"tsql_add({sv.Variable.Name.ToLowerInvariant()}, {expr})";
					var r = Query($"SELECT {expr} {from}{where}{order} LIMIT 1 OFFSET {k}", Frame);
					if (r.Rows.Count > 0) Assign(sv.Variable.Name, r.Rows[0][0]);
				}
			}
		}

		// ---------------------------------------------------------------- DML

		string TargetTable(TableReference t, out string alias)
		{
			alias = null;
			switch (t)
			{
				case NamedTableReference nt:
					alias = nt.Alias?.Value;
					return TableName(nt.SchemaObject);
				case VariableTableReference vt:
					alias = vt.Alias?.Value;
					return TableVariable(vt.Variable.Name);
			}
			throw new NotSupported("DML target " + t.GetType().Name);
		}

		/// <summary>Finds the FROM clause entry the DML target names (by alias or table name).</summary>
		(string table, string refName) ResolveTarget(TableReference target, FromClause from)
		{
			string wanted = target switch
			{
				NamedTableReference nt => nt.SchemaObject.BaseIdentifier.Value,
				VariableTableReference vt => vt.Variable.Name,
				_ => null
			};
			foreach (var tr in Flatten(from.TableReferences))
			{
				if (tr is NamedTableReference nt2)
				{
					var alias = nt2.Alias?.Value;
					if (string.Equals(alias, wanted, StringComparison.OrdinalIgnoreCase) || (alias == null && string.Equals(nt2.SchemaObject.BaseIdentifier.Value, wanted, StringComparison.OrdinalIgnoreCase)))
						return (TableName(nt2.SchemaObject), alias ?? nt2.SchemaObject.BaseIdentifier.Value);
				}
				else if (tr is VariableTableReference vt2)
				{
					var alias = vt2.Alias?.Value ?? vt2.Variable.Name;
					if (string.Equals(alias, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(vt2.Variable.Name, wanted, StringComparison.OrdinalIgnoreCase))
						return (TableVariable(vt2.Variable.Name), alias);
				}
			}
			// Not found in FROM: the target is a table of its own, FROM lists others.
			var table = TargetTable(target, out var a);
			return (table, null);
		}

		internal static IEnumerable<TableReference> Flatten(IEnumerable<TableReference> refs)
		{
			foreach (var r in refs)
			{
				if (r is JoinTableReference j)
				{
					foreach (var x in Flatten(new[] { j.FirstTableReference })) yield return x;
					foreach (var x in Flatten(new[] { j.SecondTableReference })) yield return x;
				}
				else if (r is JoinParenthesisTableReference jp)
				{
					foreach (var x in Flatten(new[] { jp.Join })) yield return x;
				}
				else yield return r;
			}
		}

		string Returning(OutputClause output, Rewriter rw, string pseudo, string table)
		{
			if (output == null) return "";
			rw.Pseudo = new HashSet<string> { pseudo };
			var cols = new List<string>();
			var types = ColumnTypes(table);
			foreach (var e in output.SelectColumns)
			{
				if (e is SelectStarExpression) { cols.Add("*"); continue; }
				if (e is not SelectScalarExpression sse) throw new NotSupported("OUTPUT element " + e.GetType().Name);
				var name = sse.ColumnName?.Value;
				if (name == null && sse.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null) name = cr.MultiPartIdentifier.Identifiers[^1].Value;
				if (sse.Expression is ColumnReferenceExpression cr2 && cr2.MultiPartIdentifier != null && types.TryGetValue(cr2.MultiPartIdentifier.Identifiers[^1].Value, out var t))
					rw.Hints[name] = t;
				else if (name != null && rw.Hint(sse.Expression) is SqlType h) rw.Hints[name] = h;
				name ??= "__col" + cols.Count;
				cols.Add(rw.Emit(sse.Expression) + " AS " + Rewriter.Quote(name));
			}
			if (cols.Contains("*")) foreach (var kv in types) rw.Hints[kv.Key] = kv.Value;
			return " RETURNING " + string.Join(", ", cols);
		}

		/// <summary>The T-SQL column types of a table (identity columns with their real type).</summary>
		Dictionary<string, SqlType> ColumnTypes(string table)
		{
			var result = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
			var r = Query("SELECT name, type FROM pragma_table_info(@__g_arg0)", null, true, table);
			if (r.Rows.Count == 0) r = Query("SELECT name, type FROM pragma_table_info(@__g_arg0, 'temp')", null, true, table);
			foreach (var row in r.Rows)
			{
				var type = (string)row[1];
				var t = type.Equals("INTEGER", StringComparison.OrdinalIgnoreCase) ? IdentityType(table, (string)row[0]) : SqlType.Parse(type);
				if (t != null) result[(string)row[0]] = t;
			}
			return result;
		}

		void AfterDml(QueryResult r, Rewriter rw, OutputClause output, OutputIntoClause into, IResultSink sink, ushort cmd)
		{
			long count = output != null || into != null ? r.Rows.Count : r.Changes;
			if (output != null)
			{
				var cols = Describe(r, rw);
				sink.Rows(cols, r.Rows);
			}
			else if (into != null)
			{
				var target = TargetTable(into.IntoTable, out _);
				var names = into.IntoTableColumns.Count > 0 ? into.IntoTableColumns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList() : null;
				InsertRows(target, names, r.Rows);
			}
			RowCount = count;
			sink.Done(cmd, NoCount ? null : count);
		}

		void InsertRows(string table, List<string> names, List<object[]> rows)
		{
			if (rows.Count == 0) return;
			int n = rows[0].Length;
			var cols = names != null ? " (" + string.Join(", ", names.Select(Rewriter.Quote)) + ")" : DefaultInsertColumns(table);
			var sql = $"INSERT INTO {Rewriter.Quote(table)}{cols} VALUES ({string.Join(", ", Enumerable.Range(0, n).Select(i => "@__g_arg" + i))})";
			foreach (var row in rows) Query(sql, null, false, row);
		}

		/// <summary>INSERT (also INSERT ... EXEC and OUTPUT INTO) without a column list fills every column but the identity, as on SQL Server.</summary>
		string DefaultInsertColumns(string table)
		{
			var identity = Query("SELECT col FROM __mx_identity WHERE tbl = @__g_arg0", null, true, table).Rows.Select(r => (string)r[0]).FirstOrDefault();
			if (identity == null) return "";
			var cols = Query("SELECT name FROM pragma_table_xinfo(@__g_arg0) WHERE hidden = 0", null, true, table)
				.Rows.Select(r => (string)r[0]).Where(c => !c.Equals(identity, StringComparison.OrdinalIgnoreCase)).ToList();
			return " (" + string.Join(", ", cols.Select(Rewriter.Quote)) + ")";
		}

		bool HasIdentity(string table) => Query("SELECT 1 FROM __mx_identity WHERE tbl = @__g_arg0", null, true, table).Rows.Count > 0;

		void Insert(InsertStatement ins, IResultSink sink)
		{
			var spec = ins.InsertSpecification;
			var rw = new Rewriter(this, ins);
			var table = TargetTable(spec.Target, out _);
			var cols = spec.Columns.Count > 0 ? " (" + string.Join(", ", spec.Columns.Select(c => Rewriter.Quote(c.MultiPartIdentifier.Identifiers[^1].Value))) + ")"
				: spec.InsertSource is ValuesInsertSource { IsDefaultValues: true } ? "" : DefaultInsertColumns(table);
			if (spec.Columns.Count > 0 && !IdentityInsert.Contains(table))
			{
				var identity = Query("SELECT col FROM __mx_identity WHERE tbl = @__g_arg0", null, true, table).Rows.Select(r => (string)r[0]).FirstOrDefault();
				if (identity != null && spec.Columns.Any(c => c.MultiPartIdentifier.Identifiers[^1].Value.Equals(identity, StringComparison.OrdinalIgnoreCase)))
					throw new SqlError(544, $"Cannot insert explicit value for identity column in table '{(spec.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value ?? table}' when IDENTITY_INSERT is set to OFF.");
			}
			string source;
			switch (spec.InsertSource)
			{
				case ValuesInsertSource v:
					source = v.IsDefaultValues ? "DEFAULT VALUES" : "VALUES " + string.Join(", ", v.RowValues.Select(row => "(" + string.Join(", ", row.ColumnValues.Select(rw.Emit)) + ")"));
					break;
				case SelectInsertSource s:
					source = rw.Emit(s.Select);
					break;
				case ExecuteInsertSource e:
					{
						var collect = new CollectingSink(sink);
						Execute(e.Execute, collect);
						var rows = collect.Sets.SelectMany(x => x.rows).ToList();
						var names = spec.Columns.Count > 0 ? spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList() : null;
						InsertRows(table, names, rows);
						RowCount = rows.Count;
						sink.Done(0xC3, NoCount ? null : rows.Count);
						return;
					}
				default: throw new NotSupported("INSERT source " + spec.InsertSource.GetType().Name);
			}
			if (spec.TopRowFilter != null) throw new NotSupported("INSERT TOP");
			var with = ins.WithCtesAndXmlNamespaces != null ? rw.Emit(ins.WithCtesAndXmlNamespaces) + " " : "";
			var returning = Returning(spec.OutputClause ?? spec.OutputIntoClause?.ToOutputClause(), rw, "inserted", table);
			var sql = $"{with}INSERT {(IgnoresDuplicates(table) ? "OR IGNORE " : "")}INTO {Rewriter.Quote(table)}{cols} {source}{returning}";
			var r = Query(sql, Frame, true);
			if (HasIdentity(table))
			{
				ScopeIdentity = LastIdentity = SQLitePCL.raw.sqlite3_last_insert_rowid(H);
			}
			AfterDml(r, rw, spec.OutputClause, spec.OutputIntoClause, sink, 0xC3);
		}

		string SetClauses(IList<SetClause> clauses, Rewriter rw, Func<string, string> wrap = null, string table = null)
		{
			var parts = new List<string>();
			var types = table != null ? ColumnTypes(table) : null;
			foreach (var c in clauses)
			{
				if (c is not AssignmentSetClause a) throw new NotSupported("SET clause " + c.GetType().Name);
				if (a.Column == null) throw new NotSupported("SET @variable = column = value");
				if (a.Variable != null) throw new NotSupported("SET @variable = column = value");
				var col = Rewriter.Quote(a.Column.MultiPartIdentifier.Identifiers[^1].Value);
				var colRef = rw.Emit(a.Column);
				var v = rw.Emit(a.NewValue);
				// a string set into a bit column is converted as SQL Server converts it ('True' is 1), not stored as text
				if (a.NewValue is StringLiteral && types != null && types.TryGetValue(a.Column.MultiPartIdentifier.Identifiers[^1].Value, out var type) && type.Kind == TypeKind.Bit)
					v = $"tsql_cast({v}, 'bit', NULL, 0)";
				v = a.AssignmentKind switch
				{
					AssignmentKind.Equals => v,
					AssignmentKind.AddEquals => $"tsql_add({colRef}, {v})",
					AssignmentKind.SubtractEquals => $"({colRef}) - ({v})",
					AssignmentKind.MultiplyEquals => $"({colRef}) * ({v})",
					AssignmentKind.DivideEquals => $"({colRef}) / ({v})",
					_ => throw new NotSupported("assignment " + a.AssignmentKind)
				};
				parts.Add(col + " = " + (wrap != null ? wrap(v) : v));
			}
			return string.Join(", ", parts);
		}

		/// <summary>
		/// UPDATE/DELETE of a CTE over one table: the CTE also yields the table's rowid, and the rows it selects are
		/// changed in the table (SET names of the CTE's plain columns map to the table's).
		/// </summary>
		bool CteTarget(WithCtesAndXmlNamespaces with, TableReference target, Rewriter rw, out string table, out string cteName, out Dictionary<string, string> columns, IList<string> changed = null)
		{
			table = null; cteName = null; columns = null;
			if (with == null || target is not NamedTableReference nt || nt.SchemaObject.SchemaIdentifier != null) return false;
			var cte = with.CommonTableExpressions.FirstOrDefault(c => c.ExpressionName.Value.Equals(nt.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase));
			if (cte == null) return false;
			if (cte.Columns.Count > 0) throw new NotSupported("UPDATE/DELETE through a CTE with a column list");
			return QueryTarget(cte.QueryExpression, cte.ExpressionName.Value, rw, out table, out cteName, out columns, changed);
		}

		/// <summary>
		/// The base table a CTE or derived table changes: the table (through nested derived tables too) that the
		/// changed columns come from; each query on the way yields that table's rowid as "__rid". With
		/// <paramref name="changed"/> null (DELETE) the query must read one table.
		/// </summary>
		bool QueryTarget(QueryExpression query, string name, Rewriter rw, out string table, out string cteName, out Dictionary<string, string> columns, IList<string> changed = null)
		{
			if (query is not QuerySpecification qs || qs.FromClause == null || qs.GroupByClause != null || qs.UniqueRowFilter == UniqueRowFilter.Distinct
				|| (changed == null && (qs.FromClause.TableReferences.Count != 1 || qs.FromClause.TableReferences[0] is not NamedTableReference)))
				throw new NotSupported("UPDATE/DELETE through a CTE or derived table that is not a plain query");
			cteName = name;
			table = null;
			columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (changed == null)
			{
				var baseRef = (NamedTableReference)qs.FromClause.TableReferences[0];
				table = TableName(baseRef.SchemaObject);
				rw.ExtraColumns[qs] = Rewriter.Quote(baseRef.Alias?.Value ?? baseRef.SchemaObject.BaseIdentifier.Value) + ".rowid AS \"__rid\"";
				return true;
			}
			foreach (var col in changed)
			{
				var (t, baseCol) = BaseColumn(qs, col, rw) ?? throw new NotSupported("UPDATE of a computed column of a CTE or derived table");
				if (table != null && !table.Equals(t, StringComparison.OrdinalIgnoreCase))
					throw new SqlError(4405, $"View or function '{name}' is not updatable because the modification affects multiple base tables.");
				table = t;
				columns[col] = baseCol;
			}
			return true;
		}

		/// <summary>The base table and column behind a column of a query; marks the rowid to carry on the way.</summary>
		(string table, string column)? BaseColumn(QuerySpecification qs, string col, Rewriter rw)
		{
			string qualifier = null, baseCol = null;
			foreach (var e in qs.SelectElements)
			{
				if (e is SelectScalarExpression sse && sse.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null
					&& string.Equals(sse.ColumnName?.Value ?? cr.MultiPartIdentifier.Identifiers[^1].Value, col, StringComparison.OrdinalIgnoreCase))
				{
					var ids = cr.MultiPartIdentifier.Identifiers;
					qualifier = ids.Count > 1 ? ids[^2].Value : null; baseCol = ids[^1].Value;
					break;
				}
				if (e is SelectScalarExpression other && string.Equals(other.ColumnName?.Value, col, StringComparison.OrdinalIgnoreCase)) return null;
			}
			if (baseCol == null)
			{
				// From a star: t.* or *.
				foreach (var star in qs.SelectElements.OfType<SelectStarExpression>())
				{
					var q = star.Qualifier?.Identifiers[^1].Value;
					foreach (var tr in Flatten(qs.FromClause.TableReferences))
						if (Names(tr, q) && HasColumn(tr, col, rw)) { qualifier = q ?? RefName(tr); baseCol = col; break; }
					if (baseCol != null) break;
				}
				if (baseCol == null) return null;
			}
			foreach (var tr in Flatten(qs.FromClause.TableReferences))
			{
				if (qualifier != null ? !Names(tr, qualifier) : !HasColumn(tr, baseCol, rw)) continue;
				switch (tr)
				{
					case NamedTableReference nt:
						rw.ExtraColumns[qs] = Rewriter.Quote(RefName(nt)) + ".rowid AS \"__rid\"";
						return (TableName(nt.SchemaObject), baseCol);
					case QueryDerivedTable qd when qd.QueryExpression is QuerySpecification inner && qd.Columns.Count == 0:
						var found = BaseColumn(inner, baseCol, rw);
						if (found != null) rw.ExtraColumns[qs] = Rewriter.Quote(qd.Alias.Value) + ".\"__rid\" AS \"__rid\"";
						return found;
					default: return null;
				}
			}
			return null;
		}

		internal static string RefName(TableReference tr) => tr switch
		{
			NamedTableReference nt => nt.Alias?.Value ?? nt.SchemaObject.BaseIdentifier.Value,
			TableReferenceWithAlias ta => ta.Alias?.Value,
			_ => null
		};

		static bool Names(TableReference tr, string qualifier) => qualifier == null || string.Equals(RefName(tr), qualifier, StringComparison.OrdinalIgnoreCase);

		/// <summary>The column names of a table, view or temp table in their order.</summary>
		internal List<string> OrderedColumns(string table)
		{
			var r = Query("SELECT name FROM pragma_table_info(@__g_arg0)", null, true, table);
			if (r.Rows.Count == 0) r = Query("SELECT name FROM pragma_table_info(@__g_arg0, 'temp')", null, true, table);
			return r.Rows.Select(row => (string)row[0]).ToList();
		}

		/// <summary>The column names of a table, view or temp table (kept for the statement being rewritten).</summary>
		HashSet<string> ColumnNames(string table, Rewriter rw)
		{
			if (rw.ColumnNameCache.TryGetValue(table, out var names)) return names;
			if (rw.ColumnNameCache.Count == 0)
			{
				// Kept across statements while neither the database's nor the connection's temp schema changed.
				var version = Query("SELECT (SELECT schema_version FROM pragma_schema_version) || '/' || (SELECT schema_version FROM temp.pragma_schema_version)", null, true).Rows[0][0] as string;
				if (version != columnNamesVersion) { columnNames.Clear(); columnNamesVersion = version; }
			}
			if (columnNames.TryGetValue(table, out names)) return rw.ColumnNameCache[table] = names;
			names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var r = Query("SELECT name FROM pragma_table_info(@__g_arg0)", null, true, table);
			if (r.Rows.Count == 0) r = Query("SELECT name FROM pragma_table_info(@__g_arg0, 'temp')", null, true, table);
			foreach (var row in r.Rows) names.Add((string)row[0]);
			return rw.ColumnNameCache[table] = columnNames[table] = names;
		}

		readonly Dictionary<string, HashSet<string>> columnNames = new(StringComparer.OrdinalIgnoreCase);
		string columnNamesVersion;

		/// <summary>Whether the columns of a FROM entry are known here (tables, views, temp tables, plain derived tables).</summary>
		internal bool KnowsColumns(TableReference tr, Rewriter rw) => tr switch
		{
			NamedTableReference nt => ColumnNames(TableName(nt.SchemaObject), rw).Count > 0,
			QueryDerivedTable qd => qd.Columns.Count == 0 && qd.QueryExpression is QuerySpecification inner && inner.FromClause != null
				&& inner.SelectElements.All(e => e is not SelectStarExpression) ,
			_ => false
		};

		internal bool HasColumn(TableReference tr, string col, Rewriter rw)
		{
			switch (tr)
			{
				case NamedTableReference nt: return ColumnNames(TableName(nt.SchemaObject), rw).Contains(col);
				case QueryDerivedTable qd when qd.QueryExpression is QuerySpecification inner:
					foreach (var e in inner.SelectElements)
					{
						if (e is SelectScalarExpression sse && string.Equals(sse.ColumnName?.Value ?? (sse.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers[^1].Value, col, StringComparison.OrdinalIgnoreCase)) return true;
						if (e is SelectStarExpression star)
							foreach (var t in Flatten(inner.FromClause.TableReferences))
								if (Names(t, star.Qualifier?.Identifiers[^1].Value) && HasColumn(t, col, rw)) return true;
					}
					return false;
			}
			return false;
		}

		void Update(UpdateStatement upd, IResultSink sink)
		{
			var spec = upd.UpdateSpecification;
			var rw = new Rewriter(this, upd);
			string withText = null, cteTable = null, cteName = null;
			Dictionary<string, string> cteColumns = null;
			if (spec.OutputClause == null && spec.OutputIntoClause == null)
			{
				var changed = spec.SetClauses.OfType<AssignmentSetClause>().Where(a => a.Column != null).Select(a => a.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();
				if (spec.FromClause == null && CteTarget(upd.WithCtesAndXmlNamespaces, spec.Target, rw, out cteTable, out cteName, out cteColumns, changed))
					withText = rw.Emit(upd.WithCtesAndXmlNamespaces) + " ";
				else if (spec.FromClause?.TableReferences.Count == 1 && spec.FromClause.TableReferences[0] is QueryDerivedTable qd && qd.Columns.Count == 0
					&& spec.Target is NamedTableReference tn && tn.SchemaObject.SchemaIdentifier == null && qd.Alias.Value.Equals(tn.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase)
					&& QueryTarget(qd.QueryExpression, qd.Alias.Value, rw, out cteTable, out cteName, out cteColumns, changed))
				{
					// UPDATE alias SET ... FROM (SELECT ... FROM t) alias: the derived table becomes a CTE.
					withText = (upd.WithCtesAndXmlNamespaces != null ? rw.Emit(upd.WithCtesAndXmlNamespaces) + ", " : "WITH ") + Rewriter.Quote(cteName) + " AS (" + rw.Emit(qd.QueryExpression) + ") ";
				}
			}
			if (withText != null)
			{
				var cq = Rewriter.Quote(cteName);
				var cond = spec.WhereClause != null ? " WHERE " + rw.EmitCondition(spec.WhereClause.SearchCondition) : "";
				var limit = spec.TopRowFilter != null ? " LIMIT " + rw.Emit(spec.TopRowFilter.Expression) : "";
				var sets = new List<string>();
				foreach (var c in spec.SetClauses)
				{
					if (c is not AssignmentSetClause a || a.Column == null || a.AssignmentKind != AssignmentKind.Equals) throw new NotSupported("this SET clause through a CTE");
					var name = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
					if (!cteColumns.TryGetValue(name, out var baseCol)) throw new NotSupported("UPDATE of a computed CTE column");
					sets.Add($"{Rewriter.Quote(baseCol)} = (SELECT {rw.Emit(a.NewValue)} FROM {cq} WHERE {cq}.\"__rid\" = {Rewriter.Quote(cteTable)}.rowid)");
				}
				var r0 = Query($"{withText}UPDATE {Rewriter.Quote(cteTable)} SET {string.Join(", ", sets)} WHERE rowid IN (SELECT \"__rid\" FROM {cq}{cond}{limit})", Frame);
				AfterDml(r0, rw, null, null, sink, 0xC5);
				return;
			}
			var with = upd.WithCtesAndXmlNamespaces != null ? rw.Emit(upd.WithCtesAndXmlNamespaces) + " " : "";
			if (spec.WhereClause?.Cursor != null) throw new NotSupported("WHERE CURRENT OF");
			var output = spec.OutputClause ?? spec.OutputIntoClause?.ToOutputClause();
			string sql;
			string table;
			if (spec.FromClause == null)
			{
				table = TargetTable(spec.Target, out _);
				var target = rw.Emit(spec.Target);
				var sets = SetClauses(spec.SetClauses, rw, table: table);
				var where = spec.WhereClause != null ? " " + rw.Emit(spec.WhereClause) : "";
				if (spec.TopRowFilter != null)
					where = $" WHERE rowid IN (SELECT rowid FROM {target}{where} LIMIT {rw.Emit(spec.TopRowFilter.Expression)})";
				sql = $"{with}UPDATE {target} SET {sets}{where}";
				if (output != null && ReadsPseudo(output, "deleted"))
				{
					// OUTPUT deleted.x: the rows as they were before, kept by rowid while the UPDATE returns.
					Query("DROP TABLE IF EXISTS temp.\"__deleted\"", Frame);
					var rows = spec.TopRowFilter != null ? where : (spec.WhereClause != null ? " " + rw.Emit(spec.WhereClause) : "");
					Query($"{with}CREATE TEMP TABLE \"__deleted\" AS SELECT rowid AS \"__rid\", * FROM {target}{rows}", Frame);
					rw.DeletedLookup = "(SELECT {0} FROM temp.\"__deleted\" WHERE \"__rid\" = " + Rewriter.Quote(table) + ".rowid)";
				}
			}
			else
			{
				var (real, refName) = ResolveTarget(spec.Target, spec.FromClause);
				table = real;
				rw.RegisterLaterals(spec.FromClause, spec);
				var from = rw.Emit(spec.FromClause);
				var cond = spec.WhereClause != null ? rw.EmitCondition(spec.WhereClause.SearchCondition) : "1";
				if (refName == null)
				{
					var sets = SetClauses(spec.SetClauses, rw, table: real);
					sql = $"{with}UPDATE {Rewriter.Quote(real)} SET {sets} {from} WHERE {cond}";
				}
				else
				{
					// UPDATE alias SET ... FROM t alias JOIN ...: each new value is read from the joined row of the
					// updated row (by rowid), so unqualified names resolve inside the FROM as on SQL Server.
					var rq = Rewriter.Quote(refName);
					var sets = SetClauses(spec.SetClauses, rw, v => $"(SELECT {v} {from} WHERE {rq}.rowid = \"__upd\".rowid AND ({cond}) LIMIT 1)", real);
					var limit = spec.TopRowFilter != null ? " LIMIT " + rw.Emit(spec.TopRowFilter.Expression) : "";
					sql = $"{with}UPDATE {Rewriter.Quote(real)} AS \"__upd\" SET {sets} WHERE \"__upd\".rowid IN (SELECT {rq}.rowid {from} WHERE {cond}{limit})";
					if (output != null && ReadsPseudo(output, "deleted"))
					{
						Query("DROP TABLE IF EXISTS temp.\"__deleted\"", Frame);
						Query($"{with}CREATE TEMP TABLE \"__deleted\" AS SELECT rowid AS \"__rid\", * FROM {Rewriter.Quote(real)} WHERE rowid IN (SELECT {rq}.rowid {from} WHERE {cond}{limit})", Frame);
						rw.DeletedLookup = "(SELECT {0} FROM temp.\"__deleted\" WHERE \"__rid\" = " + Rewriter.Quote(real) + ".rowid)";
					}
				}
			}
			var returning = Returning(output, rw, "inserted", table);
			QueryResult r;
			try { r = Query(sql + returning, Frame); }
			finally { if (rw.DeletedLookup != null) Query("DROP TABLE IF EXISTS temp.\"__deleted\"", Frame); }
			AfterDml(r, rw, spec.OutputClause, spec.OutputIntoClause, sink, 0xC5);
		}

		void Delete(DeleteStatement del, IResultSink sink)
		{
			var spec = del.DeleteSpecification;
			var rw = new Rewriter(this, del);
			if (spec.FromClause == null && spec.OutputClause == null && spec.OutputIntoClause == null && CteTarget(del.WithCtesAndXmlNamespaces, spec.Target, rw, out var cteTable, out var cteName, out _))
			{
				var withText = rw.Emit(del.WithCtesAndXmlNamespaces) + " ";
				var cq = Rewriter.Quote(cteName);
				var cond = spec.WhereClause != null ? " WHERE " + rw.EmitCondition(spec.WhereClause.SearchCondition) : "";
				var limit = spec.TopRowFilter != null ? " LIMIT " + rw.Emit(spec.TopRowFilter.Expression) : "";
				var r0 = Query($"{withText}DELETE FROM {Rewriter.Quote(cteTable)} WHERE rowid IN (SELECT \"__rid\" FROM {cq}{cond}{limit})", Frame);
				AfterDml(r0, rw, null, null, sink, 0xC4);
				return;
			}
			var with = del.WithCtesAndXmlNamespaces != null ? rw.Emit(del.WithCtesAndXmlNamespaces) + " " : "";
			if (spec.WhereClause?.Cursor != null) throw new NotSupported("WHERE CURRENT OF");
			string sql, table;
			if (spec.FromClause == null)
			{
				table = TargetTable(spec.Target, out _);
				var target = rw.Emit(spec.Target);
				var where = spec.WhereClause != null ? " " + rw.Emit(spec.WhereClause) : "";
				if (spec.TopRowFilter != null)
					where = $" WHERE rowid IN (SELECT rowid FROM {target}{where} LIMIT {rw.Emit(spec.TopRowFilter.Expression)})";
				sql = $"{with}DELETE FROM {target}{where}";
			}
			else
			{
				var (real, refName) = ResolveTarget(spec.Target, spec.FromClause);
				table = real;
				rw.RegisterLaterals(spec.FromClause, spec);
				var from = rw.Emit(spec.FromClause);
				var where = spec.WhereClause != null ? " " + rw.Emit(spec.WhereClause) : "";
				var limit = spec.TopRowFilter != null ? " LIMIT " + rw.Emit(spec.TopRowFilter.Expression) : "";
				var pick = refName != null ? Rewriter.Quote(refName) + ".rowid" : Rewriter.Quote(real) + ".rowid";
				sql = $"{with}DELETE FROM {Rewriter.Quote(real)} WHERE rowid IN (SELECT {pick} {from}{where}{limit})";
			}
			var returning = Returning(spec.OutputClause ?? spec.OutputIntoClause?.ToOutputClause(), rw, "deleted", table);
			var r = Query(sql + returning, Frame);
			AfterDml(r, rw, spec.OutputClause, spec.OutputIntoClause, sink, 0xC4);
		}

		void Merge(MergeStatement merge, IResultSink sink)
		{
			var spec = merge.MergeSpecification;
			if (spec.OutputClause != null || spec.OutputIntoClause != null) throw new NotSupported("MERGE ... OUTPUT");
			var rw = new Rewriter(this, merge);
			var table = TargetTable(spec.Target, out var targetAlias);
			targetAlias = spec.TableAlias?.Value ?? targetAlias ?? (spec.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
			var tq = Rewriter.Quote(table);
			var ta = Rewriter.Quote(targetAlias);
			string sourceAlias = spec.TableReference switch
			{
				NamedTableReference n => n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value,
				QueryDerivedTable q => q.Alias?.Value,
				InlineDerivedTable i => i.Alias?.Value,
				VariableTableReference v => v.Alias?.Value ?? v.Variable.Name,
				_ => throw new NotSupported("MERGE source " + spec.TableReference.GetType().Name)
			};
			var sa = Rewriter.Quote(sourceAlias);
			var with = merge.WithCtesAndXmlNamespaces != null ? rw.Emit(merge.WithCtesAndXmlNamespaces) + " " : "";
			var src = "__msrc" + (++TableVarCounter);
			var notMatched = "__mnm" + TableVarCounter;
			Query($"CREATE TEMP TABLE {Rewriter.Quote(src)} AS {with}SELECT {sa}.* FROM {rw.Emit(spec.TableReference)}", Frame);
			long total = 0;
			try
			{
				var on = rw.EmitCondition(spec.SearchCondition);
				Query($"CREATE TEMP TABLE {Rewriter.Quote(notMatched)} AS SELECT * FROM {Rewriter.Quote(src)} AS {sa} WHERE NOT EXISTS (SELECT 1 FROM {tq} AS {ta} WHERE {on})", Frame);
				// Each WHEN clause runs as its own statement against the target as the earlier
				// clauses left it, so one row can be changed by two WHEN MATCHED clauses. SQL
				// Server matches once and gives each row to the first clause whose condition it
				// meets. It also raises error 8672 when a target row matches more than one source
				// row, which goes through here.
				foreach (var clause in spec.ActionClauses)
				{
					var extra = clause.SearchCondition != null ? " AND (" + rw.EmitCondition(clause.SearchCondition) + ")" : "";
					switch (clause.Condition)
					{
						case MergeCondition.Matched:
							if (clause.Action is UpdateMergeAction um)
								total += Query($"UPDATE {tq} AS {ta} SET {SetClauses(um.SetClauses, rw)} FROM {Rewriter.Quote(src)} AS {sa} WHERE {on}{extra}", Frame).Changes;
							else if (clause.Action is DeleteMergeAction)
								total += Query($"DELETE FROM {tq} AS {ta} WHERE EXISTS (SELECT 1 FROM {Rewriter.Quote(src)} AS {sa} WHERE {on}{extra})", Frame).Changes;
							else throw new NotSupported("MERGE WHEN MATCHED action");
							break;
						case MergeCondition.NotMatched:
						case MergeCondition.NotMatchedByTarget:
							{
								if (clause.Action is not InsertMergeAction im) throw new NotSupported("MERGE WHEN NOT MATCHED action");
								var cols = im.Columns.Count > 0 ? " (" + string.Join(", ", im.Columns.Select(c => Rewriter.Quote(c.MultiPartIdentifier.Identifiers[^1].Value))) + ")" : "";
								string values;
								if (im.Source is ValuesInsertSource vis && !vis.IsDefaultValues && vis.RowValues.Count == 1) values = string.Join(", ", vis.RowValues[0].ColumnValues.Select(rw.Emit));
								else throw new NotSupported("MERGE INSERT source");
								total += Query($"INSERT INTO {tq}{cols} SELECT {values} FROM {Rewriter.Quote(notMatched)} AS {sa} WHERE 1{extra}", Frame).Changes;
								if (HasIdentity(table)) ScopeIdentity = LastIdentity = SQLitePCL.raw.sqlite3_last_insert_rowid(H);
								break;
							}
						case MergeCondition.NotMatchedBySource:
							if (clause.Action is DeleteMergeAction)
								total += Query($"DELETE FROM {tq} AS {ta} WHERE NOT EXISTS (SELECT 1 FROM {Rewriter.Quote(src)} AS {sa} WHERE {on}){extra}", Frame).Changes;
							else if (clause.Action is UpdateMergeAction um2)
								total += Query($"UPDATE {tq} AS {ta} SET {SetClauses(um2.SetClauses, rw)} WHERE NOT EXISTS (SELECT 1 FROM {Rewriter.Quote(src)} AS {sa} WHERE {on}){extra}", Frame).Changes;
							else throw new NotSupported("MERGE WHEN NOT MATCHED BY SOURCE action");
							break;
					}
				}
			}
			finally
			{
				Query($"DROP TABLE IF EXISTS temp.{Rewriter.Quote(src)}", Frame);
				Query($"DROP TABLE IF EXISTS temp.{Rewriter.Quote(notMatched)}", Frame);
			}
			RowCount = total;
			sink.Done(0xC5, NoCount ? null : total);
		}

		// ---------------------------------------------------------------- EXEC and procedures

		void Execute(ExecuteSpecification spec, IResultSink sink)
		{
			switch (spec.ExecutableEntity)
			{
				case ExecutableProcedureReference epr:
					{
						string schema, name;
						if (epr.ProcedureReference.ProcedureVariable != null)
							(schema, name) = ParseObjectName(Convert.ToString(ParameterValue(epr.ProcedureReference.ProcedureVariable.Name, Frame)));
						else
						{
							var son = epr.ProcedureReference.ProcedureReference.Name;
							schema = son.SchemaIdentifier?.Value ?? "dbo"; name = son.BaseIdentifier.Value;
						}
						var args = new List<CallArgument>();
						foreach (var p in epr.Parameters)
						{
							var a = new CallArgument { Name = p.Variable?.Name, Output = p.IsOutput };
							if (p.ParameterValue is VariableReference tvr && Frame.TableVars.TryGetValue(tvr.Name, out var tvTable))
								a.Value = new TableArgument { Table = tvTable };
							else if (p.ParameterValue is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Regular && cr.MultiPartIdentifier?.Count == 1)
								a.Value = cr.MultiPartIdentifier.Identifiers[0].Value; // EXEC p bareword: a string
							else if (p.ParameterValue is IdentifierLiteral il) a.Value = il.Value;
							else if (p.ParameterValue is DefaultLiteral) a.Value = DefaultMarker;
							else a.Value = Scalar(p.ParameterValue);
							if (p.IsOutput && p.ParameterValue is VariableReference vr) { a.Target = vr; a.Type = VariableType(vr.Name); }
							args.Add(a);
						}
						int rc;
						if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) rc = ExecuteSql(args, sink);
						else rc = CallProcedure((schema, name), args, sink);
						foreach (var a in args) if (a.Target != null) Assign(a.Target.Name, a.Value);
						if (spec.Variable != null) Assign(spec.Variable.Name, (long)rc);
						return;
					}
				case ExecutableStringList esl:
					{
						var sql = string.Concat(esl.Strings.Select(s => Convert.ToString(Scalar(s), CultureInfo.InvariantCulture)));
						var script = Parse(sql);
						var frame = new Frame { ProcName = Frame.ProcName };
						var saved = Frame;
						Frame = frame;
						Depth++;
						try
						{
							foreach (var batch in script.Batches) if (RunList(batch.Statements, sink) == Flow.Return) break;
						}
						finally { Depth--; DropTableVariables(frame); Frame = saved; }
						return;
					}
			}
			throw new NotSupported("EXEC of " + spec.ExecutableEntity.GetType().Name);
		}

		static readonly object DefaultMarker = new object();

		int ExecuteSql(List<CallArgument> args, IResultSink sink)
		{
			var sql = Convert.ToString(args[0].Value, CultureInfo.InvariantCulture) ?? "";
			var declared = args.Count > 1 ? ParseParameterDeclarations(Convert.ToString(args[1].Value) ?? "") : new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
			var frame = new Frame();
			var names = declared.Keys.ToList();
			int position = 0;
			foreach (var a in args.Skip(2))
			{
				var name = a.Name ?? (position < names.Count ? names[position] : null);
				position++;
				if (name == null) continue;
				if (a.Value is TableArgument ta) { frame.TableVars[name] = ta.Table; frame.Borrowed.Add(name); continue; }
				// An argument that the declaration list does not name is kept as nvarchar(max)
				// here. SQL Server rejects such an argument with an error.
				var type = declared.TryGetValue(name, out var t) ? t : SqlType.NVarCharMax;
				frame.Vars[name] = new Variable { Type = type, Value = Values.Coerce(a.Value, type) };
				a.Name = name;
			}
			// A declared parameter with no argument starts as NULL here. SQL Server fails with
			// error 8178, naming the parameter that was not supplied.
			foreach (var n in names) if (!frame.Vars.ContainsKey(n)) frame.Vars[n] = new Variable { Type = declared[n] };
			var script = Parse(sql);
			var saved = Frame;
			Frame = frame;
			Depth++;
			try
			{
				foreach (var batch in script.Batches) if (RunList(batch.Statements, sink) == Flow.Return) break;
				foreach (var a in args.Skip(2)) if (a.Output && a.Name != null && frame.Vars.TryGetValue(a.Name, out var v)) a.Value = v.Value;
			}
			finally { Depth--; DropTableVariables(frame); Frame = saved; }
			return 0;
		}

		public int CallProcedure((string schema, string name) proc, List<CallArgument> args, IResultSink sink)
		{
			var (schema, name) = proc;
			switch (name.ToLowerInvariant())
			{
				case "sp_executesql": return ExecuteSql(args, sink);
				// sp_getapplock and sp_releaseapplock take and free no lock, and the
				// extended-property procedures store nothing. They fall through to the ANALYZE
				// below and return 0. On SQL Server, sp_getapplock blocks other holders and
				// returns 0 or 1 when the lock is granted.
				case "sp_getapplock": case "sp_releaseapplock": case "sp_addextendedproperty": case "sp_updateextendedproperty":
				case "sp_updatestats":
					// The statistics of the database file's tables and indexes, as SQLite keeps them.
					Query("ANALYZE", Frame);
					return 0;
				// These return 0 with no effect, unlike on SQL Server. sp_set_session_context
				// stores no value for SESSION_CONTEXT, and sp_reset_connection leaves the
				// session's settings and temp tables as they are.
				case "sp_dropextendedproperty": case "sp_set_session_context": case "sp_reset_connection": case "sp_recompile":
				case "sp_refreshview": case "sp_refreshsqlmodule":
					return 0;
				case "sp_rename": return Rename(args);
				case "sp_spaceused": return SpaceUsed(args, sink);
				case "sp_tablecollations_100": case "sp_tablecollations_90":
					{
						var (tschema, tname) = ParseObjectName(Convert.ToString(args[0].Value));
						var table = TableName(tschema, tname);
						var rows = new List<object[]>();
						foreach (var row in Query("SELECT cid, name, type FROM pragma_table_info(@__g_arg0) ORDER BY 1", null, true, table).Rows)
						{
							var t = SqlType.Parse((string)row[2]);
							bool text = t != null && t.IsText;
							// Every text column is reported with SQL_Latin1_General_CP1_CI_AS
							// here, whatever collation it was created with.
							rows.Add(new object[] { (long)row[0] + 1, row[1], text ? Tds.TdsWriter.Collation : null, text ? "SQL_Latin1_General_CP1_CI_AS" : null });
						}
						sink.Rows(new List<Column> { new("colid", SqlType.Int), new("name", new SqlType(TypeKind.NVarChar, 128)), new("tds_collation", new SqlType(TypeKind.VarBinary, 5)), new("collation", new SqlType(TypeKind.NVarChar, 128)) }, rows);
						sink.Done(0xC1, rows.Count);
						return 0;
					}
			}
			var def = RoutineDefinition(schema + "." + name);
			if (def == null || def.Value.kind != "P")
				throw new SqlError(2812, $"Could not find stored procedure '{(schema == "dbo" ? name : schema + "." + name)}'.");
			var body = ParseRoutine(def.Value.definition) as ProcedureStatementBody ?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
			var frame = new Frame { ProcName = name };
			var parms = body.Parameters;
			for (int i = 0; i < parms.Count; i++)
			{
				var p = parms[i];
				var pname = p.VariableName.Value;
				var rw = new Rewriter(this, p);
				var type = SqlType.Parse(rw.EmitRaw(p.DataType));
				var arg = args.FirstOrDefault(a => string.Equals(a.Name, pname, StringComparison.OrdinalIgnoreCase)) ?? (i < args.Count && args[i].Name == null ? args[i] : null);
				if (type == null)
				{
					// Table-valued parameter: the caller's table, read-only.
					if (arg?.Value is TableArgument ta) { frame.TableVars[pname] = ta.Table; frame.Borrowed.Add(pname); }
					else { frame.TableVars[pname] = CreateTableOfType(rw.EmitRaw(p.DataType), pname); }
					if (arg != null) arg.Name ??= pname;
					continue;
				}
				object value;
				if (arg == null || ReferenceEquals(arg.Value, DefaultMarker))
				{
					if (p.Value == null)
						throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{pname}', which was not supplied.");
					value = Scalar(p.Value);
				}
				else value = arg.Value;
				frame.Vars[pname] = new Variable { Type = type, Value = Values.Coerce(value, type) };
				if (arg != null) arg.Name ??= pname;
			}
			foreach (var a in args)
				if (a.Name != null && !frame.Vars.ContainsKey(a.Name) && !frame.TableVars.ContainsKey(a.Name))
					throw new SqlError(8145, $"{a.Name} is not a parameter for procedure {name}.");
			var saved = Frame;
			var savedNoCount = NoCount;
			Frame = frame;
			Depth++;
			if (Depth > 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
			try
			{
				RunList(body.StatementList, sink);
				foreach (var a in args)
					if (a.Output && a.Name != null && frame.Vars.TryGetValue(a.Name, out var v)) a.Value = v.Value;
				return frame.ReturnValue;
			}
			finally
			{
				Depth--;
				DropTableVariables(frame);
				Frame = saved;
				// Only NOCOUNT is put back when the procedure ends here. SQL Server also restores
				// XACT_ABORT and other SET options that a procedure changed.
				NoCount = savedNoCount;
			}
		}

		/// <summary>sp_spaceused 'table': its rows and the pages its data and indexes take in the database file.</summary>
		int SpaceUsed(List<CallArgument> args, IResultSink sink)
		{
			if (args.Count == 0 || args[0].Value == null) throw new NotSupported("sp_spaceused without a table");
			var (schema, name) = ParseObjectName(Convert.ToString(args[0].Value));
			var table = TableName(schema, name);
			if (Query("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @__g_arg0", null, true, table).Rows.Count == 0)
				throw new SqlError(15009, $"The object '{name}' does not exist in database '{Database}' or is invalid for this operation.");
			long rows = (long)Query($"SELECT count(*) FROM {Rewriter.Quote(table)}", Frame).Rows[0][0];
			// The bytes of the stored values (SQLite here keeps no per-table page counts): all columns for the data,
			// the indexed columns and a row id per row and index for the indexes.
			long Bytes(IEnumerable<string> columns) => columns.Any()
				? Query($"SELECT sum({string.Join(" + ", columns.Select(c => $"ifnull(length(CAST({Rewriter.Quote(c)} AS BLOB)), 0)"))}) FROM {Rewriter.Quote(table)}", Frame).Rows[0][0] is long n ? n : 0
				: 0;
			long data = Bytes(OrderedColumns(table));
			long index = 0;
			foreach (var ix in Query("SELECT name FROM pragma_index_list(@__g_arg0)", null, true, table).Rows.Select(r => (string)r[0]).ToList())
				index += Bytes(Query("SELECT name FROM pragma_index_info(@__g_arg0) WHERE name IS NOT NULL", null, true, ix).Rows.Select(r => (string)r[0])) + 8 * rows;
			string Kb(long bytes) => (bytes / 1024) + " KB";
			var text = new SqlType(TypeKind.VarChar, 18);
			sink.Rows(new List<Column> { new("name", new SqlType(TypeKind.NVarChar, 128)), new("rows", new SqlType(TypeKind.Char, 20)), new("reserved", text), new("data", text), new("index_size", text), new("unused", text) },
				new List<object[]> { new object[] { name, rows.ToString(CultureInfo.InvariantCulture), Kb(data + index), Kb(data), Kb(index), "0 KB" } });
			sink.Done(0xC1, 1);
			return 0;
		}

		int Rename(List<CallArgument> args)
		{
			var from = Convert.ToString(args[0].Value);
			var to = Convert.ToString(args[1].Value);
			var kind = args.Count > 2 ? Convert.ToString(args[2].Value)?.ToUpperInvariant() : null;
			var parts = from.Split('.').Select(Rewriter.Unquote).ToList();
			if (kind == "COLUMN")
			{
				var col = parts[^1];
				var (schema, table) = parts.Count >= 3 ? (parts[^3], parts[^2]) : ("dbo", parts[^2]);
				Query($"ALTER TABLE {Rewriter.Quote(TableName(schema, table))} RENAME COLUMN {Rewriter.Quote(col)} TO {Rewriter.Quote(to)}", Frame);
				Query("UPDATE __mx_identity SET col = @__g_arg1 WHERE tbl = @__g_arg0 AND col = @__g_arg2", null, false, TableName(schema, table), to, col);
				return 0;
			}
			{
				// Any kind other than COLUMN, INDEX included, is taken as a table rename here. SQL
				// Server renames an index, statistics or a user data type for those kinds.
				var (schema, table) = parts.Count >= 2 ? (parts[^2], parts[^1]) : ("dbo", parts[^1]);
				var newName = TableName(schema, to);
				Query($"ALTER TABLE {Rewriter.Quote(TableName(schema, table))} RENAME TO {Rewriter.Quote(newName)}", Frame);
				Query("UPDATE __mx_identity SET tbl = @__g_arg1 WHERE tbl = @__g_arg0", null, false, TableName(schema, table), newName);
				return 0;
			}
		}
	}

	static class OutputExtensions
	{
		public static OutputClause ToOutputClause(this OutputIntoClause into)
		{
			var o = new OutputClause();
			foreach (var c in into.SelectColumns) o.SelectColumns.Add(c);
			o.FirstTokenIndex = into.FirstTokenIndex;
			o.LastTokenIndex = into.LastTokenIndex;
			o.ScriptTokenStream = into.ScriptTokenStream;
			return o;
		}
	}
}
