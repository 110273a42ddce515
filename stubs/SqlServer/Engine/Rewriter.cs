// Stand-in for SQL Server: rewrites parsed T-SQL fragments into SQLite's SQL.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.Engine
{
	/// <summary>
	/// Emits the tokens of a fragment, with the nodes SQLite reads differently (names, functions, TOP,
	/// string concatenation, CAST/CONVERT, table hints) rewritten.
	/// </summary>
	public sealed class Rewriter
	{
		readonly Session S;
		readonly IList<TSqlParserToken> Tokens;
		readonly Dictionary<int, List<TSqlFragment>> Starts = new();
		/// <summary>Visit order: an ancestor comes before its descendants, even when they span the same tokens.</summary>
		readonly Dictionary<TSqlFragment, int> Order = new(ReferenceEqualityComparer.Instance);

		/// <summary>Result column type hints of the outermost query, by column name.</summary>
		public readonly Dictionary<string, SqlType> Hints = new(StringComparer.OrdinalIgnoreCase);
		public QuerySpecification TopQuery;
		/// <summary>Type hints of inner queries' named columns (derived tables, CTEs), used where the result column has no declared type.</summary>
		public readonly Dictionary<string, SqlType> InnerHints = new(StringComparer.OrdinalIgnoreCase);
		/// <summary>Extra select elements for a query (the rowid of a CTE updated through).</summary>
		public readonly Dictionary<QuerySpecification, string> ExtraColumns = new(ReferenceEqualityComparer.Instance);
		/// <summary>Pseudo tables (inserted/deleted) whose columns are emitted unqualified (RETURNING).</summary>
		public HashSet<string> Pseudo;
		/// <summary>With OUTPUT deleted.x in UPDATE: the format ({0} = column) reading the old value of the updated row.</summary>
		public string DeletedLookup;
		/// <summary>Variables replaced by expressions (inline table-valued functions).</summary>
		public Dictionary<string, string> VariableSubstitutes;
		/// <summary>Column qualifier (alias) replacements, lower-case.</summary>
		public Dictionary<string, string> QualifierMap;
		/// <summary>Counter for names of unnamed result columns.</summary>
		int unnamed;

		public Rewriter(Session session, TSqlFragment root)
		{
			S = session;
			Tokens = root.ScriptTokenStream;
			root.Accept(new Collector(this));
			root.Accept(new JoinScope(this));
		}

		/// <summary>Unqualified columns of an ON clause, qualified with the one FROM entry in the join's scope that has them
		/// (SQLite resolves ON against every table of the FROM, SQL Server against those joined so far).</summary>
		public readonly Dictionary<string, HashSet<string>> ColumnNameCache = new(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<ColumnReferenceExpression, string> OnQualifiers = new(ReferenceEqualityComparer.Instance);

		sealed class JoinScope : TSqlFragmentVisitor
		{
			readonly Rewriter R;
			public JoinScope(Rewriter r) { R = r; }
			public override void Visit(QualifiedJoin join)
			{
				if (join.SearchCondition == null) return;
				var scope = Session.Flatten(new[] { join.FirstTableReference, join.SecondTableReference }).ToList();
				if (scope.Any(t => !R.S.KnowsColumns(t, R))) return;
				var columns = new OnColumns();
				join.SearchCondition.Accept(columns);
				foreach (var c in columns.Found)
				{
					var name = c.MultiPartIdentifier.Identifiers[0].Value;
					var having = scope.Where(t => R.S.HasColumn(t, name, R)).ToList();
					if (having.Count == 1 && Session.RefName(having[0]) is string alias) R.OnQualifiers[c] = alias;
				}
			}
		}

		sealed class OnColumns : TSqlFragmentVisitor
		{
			public readonly List<ColumnReferenceExpression> Found = new();
			public override void Visit(ColumnReferenceExpression node)
			{
				if (node.ColumnType == ColumnType.Regular && node.MultiPartIdentifier?.Count == 1) Found.Add(node);
			}
			public override void ExplicitVisit(ScalarSubquery node) { }
			public override void ExplicitVisit(ExistsPredicate node) { }
			public override void ExplicitVisit(InPredicate node) { node.Expression?.Accept(this); }
		}

		sealed class Collector : TSqlFragmentVisitor
		{
			readonly Rewriter R;
			public Collector(Rewriter r) { R = r; }
			public override void Visit(TSqlFragment node)
			{
				R.Order[node] = R.Order.Count;
				if (node.FirstTokenIndex < 0 || !IsSpecial(node)) return;
				if (!R.Starts.TryGetValue(node.FirstTokenIndex, out var list)) R.Starts[node.FirstTokenIndex] = list = new List<TSqlFragment>();
				list.Add(node);
			}
		}

		static bool IsSpecial(TSqlFragment f) => f is Identifier || f is SchemaObjectName || f is NamedTableReference || f is VariableTableReference
			|| f is FunctionCall || f is LeftFunctionCall || f is RightFunctionCall || f is CastCall || f is ConvertCall || f is TryCastCall || f is TryConvertCall
			|| (f is BinaryExpression b && b.BinaryExpressionType is BinaryExpressionType.Add or BinaryExpressionType.Subtract) || f is QuerySpecification || f is GlobalVariableExpression
			|| f is ParameterlessCall || f is ColumnReferenceExpression || f is OffsetClause || f is UnqualifiedJoin || f is SchemaObjectFunctionTableReference
			|| f is GlobalFunctionTableReference || f is QueryDerivedTable || f is InlineDerivedTable || f is VariableReference || f is LikePredicate
			|| f is AtTimeZoneCall || f is ParseCall || f is TryParseCall || f is FullTextPredicate || f is NextValueForExpression || f is OpenJsonTableReference
			|| f is IIfCall || f is UnaryExpression { UnaryExpressionType: UnaryExpressionType.BitwiseNot } || f is BooleanComparisonExpression || f is ExistsPredicate || f is BinaryQueryExpression || f is QueryParenthesisExpression || f is PivotedTableReference || f is UnpivotedTableReference;

		public string Emit(TSqlFragment f)
		{
			if (f == null || f.FirstTokenIndex < 0) return "";
			if (IsSpecial(f)) return Special(f);
			return EmitRange(f.FirstTokenIndex, f.LastTokenIndex, f);
		}

		/// <summary>A search condition emitted on its own: ScriptDom's EXISTS predicate leaves its keyword outside its tokens.</summary>
		public string EmitCondition(BooleanExpression b)
		{
			int k = b.FirstTokenIndex - 1;
			while (k >= 0 && Tokens[k].TokenType is TSqlTokenType.WhiteSpace or TSqlTokenType.LeftParenthesis) k--;
			bool lost = b.FirstTokenIndex > 0 && k >= 0 && Tokens[k].TokenType == TSqlTokenType.Exists && Tokens[b.FirstTokenIndex].TokenType == TSqlTokenType.LeftParenthesis;
			return (lost ? "EXISTS " : "") + Emit(b);
		}

		string EmitDefault(TSqlFragment f) => EmitRange(f.FirstTokenIndex, f.LastTokenIndex, f);

		public string EmitRange(int start, int end, TSqlFragment self)
		{
			var sb = new StringBuilder();
			for (int i = start; i <= end; i++)
			{
				TSqlFragment best = null;
				if (Starts.TryGetValue(i, out var list))
				{
					foreach (var f in list)
					{
						if (ReferenceEquals(f, self) || f.LastTokenIndex > end) continue;
						if (self != null && f.FirstTokenIndex == self.FirstTokenIndex && f.LastTokenIndex == self.LastTokenIndex
							&& Order.TryGetValue(f, out var fo) && Order.TryGetValue(self, out var so) && fo < so) continue;
						if (best == null || f.LastTokenIndex > best.LastTokenIndex) best = f;
					}
				}
				if (best != null)
				{
					sb.Append(' ').Append(Special(best)).Append(' ');
					i = best.LastTokenIndex;
					continue;
				}
				sb.Append(Token(Tokens[i]));
			}
			return sb.ToString();
		}

		string Token(TSqlParserToken t)
		{
			switch (t.TokenType)
			{
				case TSqlTokenType.WhiteSpace: case TSqlTokenType.SingleLineComment: case TSqlTokenType.MultilineComment: return " ";
				case TSqlTokenType.Semicolon: return " ";
				case TSqlTokenType.QuotedIdentifier: return Quote(Unquote(t.Text));
				case TSqlTokenType.UnicodeStringLiteral: return t.Text.Substring(1);
				case TSqlTokenType.HexLiteral: return "X'" + t.Text.Substring(2) + "'";
				case TSqlTokenType.Variable: return Var(t.Text);
				case TSqlTokenType.EndOfFile: return "";
			}
			return t.Text;
		}

		public static string Unquote(string s)
		{
			if (s.StartsWith("[") && s.EndsWith("]")) return s.Substring(1, s.Length - 2).Replace("]]", "]");
			if (s.StartsWith("\"") && s.EndsWith("\"")) return s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
			return s;
		}

		public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

		string Var(string name)
		{
			if (VariableSubstitutes != null && VariableSubstitutes.TryGetValue(name.ToLowerInvariant(), out var sub)) return "(" + sub + ")";
			return name.ToLowerInvariant();
		}

		static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

		static NotSupported Unsupported(string what) => new NotSupported(what);

		string Special(TSqlFragment f)
		{
			switch (f)
			{
				case Identifier id:
					{
						int k = id.FirstTokenIndex - 1;
						while (k >= 0 && Tokens[k].TokenType == TSqlTokenType.WhiteSpace) k--;
						// Only case sensitivity is read from the collation name. Accent and width
						// sensitivity are dropped, and SQLite's NOCASE folds ASCII letters only.
						// So under a case-insensitive collation 'É' = 'é' is false here, though
						// SQL Server finds it true.
						if (k >= 0 && Tokens[k].TokenType == TSqlTokenType.Collate)
							return id.Value.Contains("_CS_", StringComparison.OrdinalIgnoreCase) || id.Value.EndsWith("_BIN", StringComparison.OrdinalIgnoreCase) || id.Value.EndsWith("_BIN2", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE";
						return Quote(id.Value);
					}
				case SchemaObjectName son: return Quote(S.TableName(son));
				case NamedTableReference nt: return NamedTable(nt);
				case VariableTableReference vt:
					return Quote(S.TableVariable(vt.Variable.Name)) + (vt.Alias != null ? " AS " + Quote(vt.Alias.Value) : " AS " + Quote(vt.Variable.Name));
				case VariableReference v: return Var(v.Name);
				case GlobalVariableExpression g: return S.GlobalParameter(g.Name);
				case ParameterlessCall pc:
					switch (pc.ParameterlessCallType)
					{
						case ParameterlessCallType.CurrentTimestamp: return "tsql_getdate()";
						// CURRENT_USER, SESSION_USER, SYSTEM_USER and USER all give the fixed text
						// 'sa' here, whereas SQL Server gives the name of the current user or
						// login.
						default: return "'sa'";
					}
				case ColumnReferenceExpression c: return Column(c);
				case FunctionCall fc: return Function(fc);
				case LeftFunctionCall lf: return "tsql_left(" + string.Join(", ", lf.Parameters.Select(Emit)) + ")";
				case RightFunctionCall rf: return "tsql_right(" + string.Join(", ", rf.Parameters.Select(Emit)) + ")";
				case CastCall cc: return $"tsql_cast({Emit(cc.Parameter)}, {Lit(TypeText(cc.DataType))}, NULL, 0)";
				case TryCastCall tc: return $"tsql_cast({Emit(tc.Parameter)}, {Lit(TypeText(tc.DataType))}, NULL, 1)";
				case ConvertCall cv: return $"tsql_cast({Emit(cv.Parameter)}, {Lit(TypeText(cv.DataType))}, {(cv.Style == null ? "NULL" : Emit(cv.Style))}, 0)";
				case TryConvertCall tv: return $"tsql_cast({Emit(tv.Parameter)}, {Lit(TypeText(tv.DataType))}, {(tv.Style == null ? "NULL" : Emit(tv.Style))}, 1)";
				case BinaryExpression be: return $"tsql_{(be.BinaryExpressionType == BinaryExpressionType.Subtract ? "sub" : "add")}({Emit(be.FirstExpression)}, {Emit(be.SecondExpression)})";
				case UnaryExpression { UnaryExpressionType: UnaryExpressionType.BitwiseNot } bn:
					{
						// ~ of a bit is the other bit (the product's SQL applies ~ to bits only); of another integer, its bitwise not
						var x = Emit(bn.Expression);
						// The 0/1 test also catches int values, so ~1 on an int column gives 0
						// here, where SQL Server gives -2.
						return $"(CASE WHEN ({x}) IN (0, 1) THEN 1 - ({x}) ELSE ~({x}) END)";
					}
				case IIfCall iif: return $"(CASE WHEN {EmitCondition(iif.Predicate)} THEN {Emit(iif.ThenExpression)} ELSE {Emit(iif.ElseExpression)} END)";
				case QuerySpecification qs: return Query(qs);
				case OffsetClause oc:
					return "LIMIT " + (oc.FetchExpression != null ? Emit(oc.FetchExpression) : "-1") + " OFFSET " + Emit(oc.OffsetExpression);
				case UnqualifiedJoin uj: return Join(uj);
				case SchemaObjectFunctionTableReference sf: return TableFunction(sf.SchemaObject.BaseIdentifier.Value, sf.SchemaObject, sf.Parameters, sf.Alias);
				case GlobalFunctionTableReference gf: return TableFunction(gf.Name.Value, null, gf.Parameters, gf.Alias);
				case OpenJsonTableReference oj:
					// OPENJSON with a WITH schema is refused here; SQL Server returns the declared
					// typed columns.
					if (oj.SchemaDeclarationItems != null && oj.SchemaDeclarationItems.Count > 0) throw Unsupported("OPENJSON ... WITH (...)");
					// The type column carries SQLite json_each's type names, such as 'text',
					// 'integer' or 'object'. SQL Server's OPENJSON gives int codes instead: 0
					// null, 1 string, 2 number, 3 boolean, 4 array, 5 object.
					return $"(SELECT key AS \"key\", value AS \"value\", type AS \"type\" FROM json_each({Emit(oj.Variable)}{(oj.RowPattern != null ? ", " + Emit(oj.RowPattern) : "")}))" + (oj.Alias != null ? " AS " + Quote(oj.Alias.Value) : "");
				case QueryDerivedTable qd:
					{
						var inner = Emit(qd.QueryExpression);
						if (qd.Columns != null && qd.Columns.Count > 0)
							inner = "WITH \"__d\"(" + string.Join(", ", qd.Columns.Select(c => Quote(c.Value))) + ") AS (" + inner + ") SELECT * FROM \"__d\"";
						return "(" + inner + ")" + (qd.Alias != null ? " AS " + Quote(qd.Alias.Value) : "");
					}
				case InlineDerivedTable idt:
					{
						var rows = string.Join(", ", idt.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(Emit)) + ")"));
						var cols = idt.Columns.Count > 0 ? "(" + string.Join(", ", idt.Columns.Select(c => Quote(c.Value))) + ")" : "";
						return "(WITH \"__v\"" + cols + " AS (VALUES " + rows + ") SELECT * FROM \"__v\")" + (idt.Alias != null ? " AS " + Quote(idt.Alias.Value) : "");
					}
				case LikePredicate lp:
					{
						var s = $"{Emit(lp.FirstExpression)} {(lp.NotDefined ? "NOT " : "")}LIKE {Emit(lp.SecondExpression)}";
						if (lp.EscapeExpression != null) s += " ESCAPE " + Emit(lp.EscapeExpression);
						else if (lp.SecondExpression is StringLiteral sl && sl.Value.Contains('[')) s = $"tsql_like({Emit(lp.FirstExpression)}, {Emit(lp.SecondExpression)}) = {(lp.NotDefined ? 0 : 1)}";
						return s;
					}
				case PivotedTableReference pv: return Pivot(pv);
				case BinaryQueryExpression bq:
					{
						string Side(QueryExpression q)
						{
							var text = Emit(q);
							return q is QuerySpecification qs2 && (qs2.TopRowFilter != null || qs2.OrderByClause != null || qs2.OffsetClause != null) ? "SELECT * FROM (" + text + ")" : text;
						}
						var op = bq.BinaryQueryExpressionType switch
						{
							BinaryQueryExpressionType.Union => bq.All ? "UNION ALL" : "UNION",
							BinaryQueryExpressionType.Except => "EXCEPT",
							_ => "INTERSECT"
						};
						var text = Side(bq.FirstQueryExpression) + " " + op + " " + Side(bq.SecondQueryExpression);
						if (bq.OrderByClause != null) text += " " + Emit(bq.OrderByClause);
						if (bq.OffsetClause != null) text += " " + Special(bq.OffsetClause);
						return text;
					}
				case BooleanComparisonExpression bc:
					{
						var op = bc.ComparisonType switch
						{
							BooleanComparisonType.Equals => "=",
							BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
							BooleanComparisonType.GreaterThan => ">",
							BooleanComparisonType.LessThan => "<",
							BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
							BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
							_ => throw Unsupported("comparison " + bc.ComparisonType)
						};
						var left = Emit(bc.FirstExpression);
						var right = Emit(bc.SecondExpression);
						// Text compares case-insensitively under SQL Server's default collation; a plain column brings its
						// NOCASE along, anything else is given it here.
						bool plain = bc.FirstExpression is ColumnReferenceExpression || bc.SecondExpression is ColumnReferenceExpression
							|| bc.FirstExpression is NumericLiteral or IntegerLiteral || bc.SecondExpression is NumericLiteral or IntegerLiteral
							|| bc.FirstExpression is ScalarSubquery || bc.SecondExpression is ScalarSubquery
							|| left.Contains("COLLATE", StringComparison.OrdinalIgnoreCase) || right.Contains("COLLATE", StringComparison.OrdinalIgnoreCase);
						// The added NOCASE folds ASCII letters only, so text differing in
						// non-ASCII case, such as 'É' and 'é', compares unequal here but equal
						// under SQL Server's default case-insensitive collation.
						return $"{left} {op} {right}{(plain ? "" : " COLLATE NOCASE")}";
					}
				case QueryParenthesisExpression qp:
					{
						// SQLite takes no parenthesized query in a query's place: it becomes a derived table.
						var text = "SELECT * FROM (" + Emit(qp.QueryExpression) + ")";
						if (qp.OrderByClause != null) text += " " + Emit(qp.OrderByClause);
						if (qp.OffsetClause != null) text += " " + Special(qp.OffsetClause);
						return text;
					}
				case ExistsPredicate ep: return Emit(ep.Subquery);
				case UnpivotedTableReference up:
					{
						// UNPIVOT: one SELECT per listed column (rows with NULL left out), joined by UNION ALL.
						var source = Emit(up.TableReference);
						var inCols = up.InColumns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList();
						var keep = S.ColumnsOf("SELECT * FROM " + source).Where(c => !inCols.Contains(c, StringComparer.OrdinalIgnoreCase)).Select(Quote).ToList();
						var parts = inCols.Select(c => $"SELECT {string.Join("", keep.Select(k => k + ", "))}{Lit(c)} AS {Quote(up.PivotColumn.Value)}, {Quote(c)} AS {Quote(up.ValueColumn.Value)} FROM {source} WHERE {Quote(c)} IS NOT NULL");
						return "(" + string.Join(" UNION ALL ", parts) + ")" + (up.Alias != null ? " AS " + Quote(up.Alias.Value) : "");
					}
				// AT TIME ZONE, PARSE, TRY_PARSE, full-text predicates and NEXT VALUE FOR raise
				// NotSupported here, while SQL Server evaluates them.
				case AtTimeZoneCall: throw Unsupported("AT TIME ZONE");
				case ParseCall: throw Unsupported("PARSE");
				case TryParseCall: throw Unsupported("TRY_PARSE");
				case FullTextPredicate: throw Unsupported("CONTAINS/FREETEXT (full-text search)");
				case NextValueForExpression: throw Unsupported("NEXT VALUE FOR (sequences)");
			}
			return EmitDefault(f);
		}

		public string TypeText(DataTypeReference dt) => EmitRaw(dt);

		/// <summary>The plain T-SQL text of a fragment.</summary>
		public string EmitRaw(TSqlFragment f)
		{
			var sb = new StringBuilder();
			for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++)
			{
				var t = Tokens[i];
				if (t.TokenType is TSqlTokenType.WhiteSpace or TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment) { sb.Append(' '); continue; }
				sb.Append(t.TokenType == TSqlTokenType.QuotedIdentifier ? Unquote(t.Text) : t.Text);
			}
			return sb.ToString().Trim();
		}

		string NamedTable(NamedTableReference nt)
		{
			var son = nt.SchemaObject;
			var name = S.TableName(son);
			var alias = nt.Alias?.Value;
			if (alias == null && name != son.BaseIdentifier.Value) alias = son.BaseIdentifier.Value;
			return Quote(name) + (alias != null ? " AS " + Quote(alias) : "");
		}

		string Column(ColumnReferenceExpression c)
		{
			if (c.ColumnType == ColumnType.Wildcard)
			{
				if (c.MultiPartIdentifier == null) return "*";
				return Quote(Qualifier(c.MultiPartIdentifier.Identifiers[^1].Value)) + ".*";
			}
			// $IDENTITY is refused here; SQL Server resolves it to the table's identity column.
			if (c.ColumnType == ColumnType.IdentityCol) throw Unsupported("$IDENTITY");
			if (c.MultiPartIdentifier == null) return EmitDefault(c);
			var ids = c.MultiPartIdentifier.Identifiers;
			if (ids.Count == 1)
			{
				if (OnQualifiers.TryGetValue(c, out var on)) return Quote(Qualifier(on)) + "." + Quote(ids[0].Value);
				if (LateralAliases.Count > 0 && LateralOf(c, ids[0].Value) is string lateral)
					return $"json_extract({Quote(lateral)}.value, {Lit("$.\"" + ids[0].Value + "\"")})";
				return Quote(ids[0].Value);
			}
			var q = ids[ids.Count - 2].Value;
			if (LateralAliases.ContainsKey(q) && !OutsideLateralQuery(c, q)) return $"json_extract({Quote(q)}.value, {Lit("$.\"" + ids[^1].Value + "\"")})";
			if (DeletedLookup != null && q.Equals("deleted", StringComparison.OrdinalIgnoreCase)) return string.Format(DeletedLookup, Quote(ids[^1].Value));
			if (Pseudo != null && Pseudo.Contains(q.ToLowerInvariant())) return Quote(ids[^1].Value);
			return Quote(Qualifier(q)) + "." + Quote(ids[^1].Value);
		}

		string Qualifier(string q)
		{
			if (QualifierMap != null && QualifierMap.TryGetValue(q.ToLowerInvariant(), out var m)) return m;
			return q;
		}

		public static readonly HashSet<string> DateParts = new(StringComparer.OrdinalIgnoreCase)
		{
			"year","yy","yyyy","quarter","qq","q","month","mm","m","dayofyear","dy","y","day","dd","d","week","wk","ww","weekday","dw","w",
			"hour","hh","minute","mi","n","second","ss","s","millisecond","ms","microsecond","mcs","nanosecond","ns","iso_week","isowk","isoww","tzoffset","tz"
		};

		string Args(IList<ScalarExpression> ps) => string.Join(", ", ps.Select(Emit));

		string Function(FunctionCall fc)
		{
			var name = fc.FunctionName.Value;
			var upper = name.ToUpperInvariant();
			var ps = fc.Parameters;
			string over = fc.OverClause != null ? " " + EmitDefault(fc.OverClause) : "";
			if (fc.CallTarget is ExpressionCallTarget ect)
			{
				// A .value() method call ignores both its XQuery path and its type argument and
				// returns the whole target unescaped. SQL Server evaluates the path and converts
				// the result to the named type.
				if (upper == "VALUE") return $"tsql_xml_unescape({Emit(ect.Expression)})";
				throw Unsupported("method call ." + name + "()");
			}
			if (fc.CallTarget is MultiPartIdentifierCallTarget mp)
			{
				var schema = mp.MultiPartIdentifier.Identifiers[^1].Value;
				var udfArgs = ps.Select(a => a is VariableReference tv && S.TableVariableOrNull(tv.Name) is string table ? Lit("\u0001" + table) : a is DefaultLiteral ? Lit(Session.DefaultArgument) : Emit(a));
				return $"tsql_udf({Lit(schema + "." + name)}{(ps.Count > 0 ? ", " : "")}{string.Join(", ", udfArgs)})";
			}
			string DatePart() => Lit(ps[0] is ColumnReferenceExpression cr ? cr.MultiPartIdentifier.Identifiers[^1].Value : ps[0] is StringLiteral sl ? sl.Value : EmitRaw(ps[0]));
			string Rest(int from) => string.Join(", ", ps.Skip(from).Select(Emit));
			switch (upper)
			{
				case "ISNULL": return $"ifnull({Args(ps)})";
				// SYSDATETIME becomes the same call as GETDATE, so it carries no more precision
				// than GETDATE. SQL Server gives it datetime2(7).
				case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return "tsql_getdate()";
				case "GETUTCDATE": case "SYSUTCDATETIME": return "tsql_getutcdate()";
				// SYSDATETIMEOFFSET is the same call as GETDATE here, so no time zone offset comes
				// back, unlike SQL Server's datetimeoffset result.
				case "SYSDATETIMEOFFSET": return "tsql_getdate()";
				case "DATEADD": return $"tsql_dateadd({DatePart()}, {Rest(1)})";
				case "DATEDIFF": case "DATEDIFF_BIG": return $"tsql_datediff({DatePart()}, {Rest(1)})";
				case "DATEPART": return $"tsql_datepart({DatePart()}, {Rest(1)})";
				case "DATENAME": return $"tsql_datename({DatePart()}, {Rest(1)})";
				case "DATETRUNC": return $"tsql_datetrunc({DatePart()}, {Rest(1)})";
				case "YEAR": return $"tsql_datepart('year', {Args(ps)})";
				case "MONTH": return $"tsql_datepart('month', {Args(ps)})";
				case "DAY": return $"tsql_datepart('day', {Args(ps)})";
				case "COUNT": case "COUNT_BIG":
					if (ps.Count == 1 && ps[0] is ColumnReferenceExpression star && star.ColumnType == ColumnType.Wildcard) return "count(*)" + over;
					return $"count({(fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "")}{Args(ps)})" + over;
				case "SUM": case "MIN": case "MAX": case "AVG":
					return $"{upper.ToLowerInvariant()}({(fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "")}{Args(ps)})" + over;
				case "STRING_AGG":
					{
						var order = fc.WithinGroupClause != null ? " " + EmitDefault(fc.WithinGroupClause.OrderByClause) : "";
						return $"group_concat(tsql_str({Emit(ps[0])}), {Emit(ps[1])}{order})" + over;
					}
				case "SUBSTRING": return $"substr({Args(ps)})";
				case "LEN": return $"tsql_len({Args(ps)})";
				case "DATALENGTH": return $"tsql_datalength({Args(ps)})";
				case "UPPER": return $"tsql_upper({Args(ps)})";
				case "LOWER": return $"tsql_lower({Args(ps)})";
				case "LTRIM": case "RTRIM": case "TRIM": case "REPLACE": case "ABS": case "REVERSE": case "SIGN":
					return $"tsql_{upper.ToLowerInvariant()}({Args(ps)})";
				case "NEWID": case "NEWSEQUENTIALID": return "tsql_newid()";
				case "SCOPE_IDENTITY": return S.GlobalParameter("SCOPE_IDENTITY");
				case "ERROR_MESSAGE": case "ERROR_NUMBER": case "ERROR_SEVERITY": case "ERROR_STATE": case "ERROR_LINE": case "ERROR_PROCEDURE":
					return S.GlobalParameter(upper);
				case "XACT_STATE": return S.GlobalParameter(upper);
				case "ROW_NUMBER": case "RANK": case "DENSE_RANK": case "NTILE": case "LAG": case "LEAD": case "FIRST_VALUE": case "LAST_VALUE": case "PERCENT_RANK": case "CUME_DIST":
					return $"{upper.ToLowerInvariant()}({Args(ps)})" + over;
				// SQLite's char accepts any code point, so CHAR(256) gives a character here. SQL
				// Server's CHAR gives NULL outside 0 to 255.
				case "CHAR": case "NCHAR": return $"char({Args(ps)})";
				case "ASCII": case "UNICODE": return $"unicode({Args(ps)})";
				case "JSON_VALUE": return $"json_extract({Args(ps)})";
				// JSON_VALUE and JSON_QUERY both become json_extract. In lax mode SQL Server gives
				// NULL from JSON_VALUE for an object or array, and NULL from JSON_QUERY for a
				// scalar; here both return whatever the path finds.
				case "JSON_QUERY": return $"json_extract({Args(ps)})";
				case "ISJSON": return $"json_valid({Args(ps)})";
				case "NULLIF": return $"nullif({Args(ps)})";
				case "COALESCE": return $"coalesce({Args(ps)})";
				case "CHECKSUM": case "BINARY_CHECKSUM": return $"tsql_checksum({Args(ps)})";
				case "HASHBYTES": return $"tsql_hashbytes({Args(ps)})";
			}
			if (Functions.Known.Contains(upper)) return $"tsql_{upper.ToLowerInvariant()}({Args(ps)})" + over;
			throw new SqlError(195, $"'{name}' is not a recognized built-in function name.", 15);
		}

		string TableFunction(string name, SchemaObjectName son, IList<ScalarExpression> ps, Identifier alias)
		{
			var a = alias != null ? " AS " + Quote(alias.Value) : "";
			if (name.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase))
				return $"(SELECT value AS \"value\", key + 1 AS \"ordinal\" FROM json_each(tsql_split_json({Args(ps)})))" + a;
			if (name.Equals("dm_exec_describe_first_result_set", StringComparison.OrdinalIgnoreCase))
				return "(SELECT * FROM " + Quote(S.DescribeFirstResultSet(ps.Select(S.Scalar).ToList())) + ")" + a;
			if (son != null && S.TryInlineFunction(son, ps, this, out var inner)) return "(" + inner + ")" + a;
			throw Unsupported("table function " + name);
		}

		string Join(UnqualifiedJoin uj)
		{
			var first = Emit(uj.FirstTableReference);
			switch (uj.UnqualifiedJoinType)
			{
				case UnqualifiedJoinType.CrossJoin: return first + " CROSS JOIN " + Emit(uj.SecondTableReference);
				case UnqualifiedJoinType.CrossApply:
				case UnqualifiedJoinType.OuterApply:
					{
						var second = uj.SecondTableReference;
						bool outer = uj.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply;
						if (second is GlobalFunctionTableReference || second is OpenJsonTableReference || second is NamedTableReference || second is VariableTableReference)
							return first + (outer ? " LEFT JOIN " : " JOIN ") + Emit(second) + " ON 1";
						if (second is SchemaObjectFunctionTableReference sys && sys.SchemaObject.SchemaIdentifier?.Value.Equals("sys", StringComparison.OrdinalIgnoreCase) == true)
							return first + (outer ? " LEFT JOIN " : " JOIN ") + Emit(second) + " ON 1";
						var lateral = Lateral(second);
						if (lateral == null) throw Unsupported((outer ? "OUTER" : "CROSS") + " APPLY of " + second.GetType().Name);
						var (alias, columns, query) = lateral.Value;
						var obj = string.Join(", ", columns.Select(c => Lit(c) + ", " + Quote(c)));
						// Rows of the applied query pass through json_object, which SQLite refuses
						// for BLOB values. A varbinary column read through CROSS or OUTER APPLY
						// therefore fails here, though SQL Server returns it.
						return first + (outer ? " LEFT JOIN " : " JOIN ") + $"json_each((SELECT json_group_array(json_object({obj})) FROM ({query}))) AS {Quote(alias)}" + (outer ? " ON 1" : "");
					}
			}
			throw Unsupported(uj.UnqualifiedJoinType.ToString());
		}

		/// <summary>PIVOT: one aggregate of CASE per listed value, grouped by the source's other columns.</summary>
		string Pivot(PivotedTableReference pv)
		{
			var source = Emit(pv.TableReference);
			var sourceColumns = S.ColumnsOf("SELECT * FROM " + source);
			var pivotCol = pv.PivotColumn.MultiPartIdentifier.Identifiers[^1].Value;
			var valueCols = pv.ValueColumns.Select(v => v.MultiPartIdentifier.Identifiers[^1].Value).ToList();
			if (valueCols.Count != 1) throw Unsupported("PIVOT of several value columns");
			var group = sourceColumns.Where(c => !c.Equals(pivotCol, StringComparison.OrdinalIgnoreCase) && !valueCols.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
			var agg = pv.AggregateFunctionIdentifier.Identifiers[^1].Value.ToLowerInvariant();
			if (agg == "count_big") agg = "count";
			var cols = new List<string>(group.Select(Quote));
			foreach (var v in pv.InColumns)
				cols.Add($"{agg}(CASE WHEN tsql_str({Quote(pivotCol)}) = {Lit(v.Value)} COLLATE NOCASE THEN {Quote(valueCols[0])} END) AS {Quote(v.Value)}");
			var groupBy = group.Count > 0 ? " GROUP BY " + string.Join(", ", group.Select(Quote)) : "";
			return $"(SELECT {string.Join(", ", cols)} FROM {source}{groupBy})" + (pv.Alias != null ? " AS " + Quote(pv.Alias.Value) : "");
		}

		/// <summary>Aliases of APPLY right sides: SQLite has no LATERAL, so their rows travel as JSON through json_each.</summary>
		public readonly Dictionary<string, List<string>> LateralAliases = new(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, (int first, int last, int queryFirst, int queryLast)> LateralSpans = new(StringComparer.OrdinalIgnoreCase);
		TSqlFragment LateralQuery;

		/// <summary>The APPLY alias an unqualified column names: the one APPLY with that column, read outside its own query.</summary>
		string LateralOf(ColumnReferenceExpression c, string name)
		{
			string found = null;
			foreach (var (alias, cols) in LateralAliases)
			{
				if (!cols.Contains(name, StringComparer.OrdinalIgnoreCase)) continue;
				// Only in the query whose FROM holds the APPLY, and not inside the APPLY's own query.
				if (!LateralSpans.TryGetValue(alias, out var span) || c.ScriptTokenStream != Tokens) return null;
				if (c.FirstTokenIndex < span.queryFirst || c.FirstTokenIndex > span.queryLast || (c.FirstTokenIndex >= span.first && c.FirstTokenIndex <= span.last)) continue;
				if (found != null) return null;
				found = alias;
			}
			return found;
		}

		/// <summary>Whether a column lies outside the query whose FROM holds the APPLY of that alias, so the alias there names another table.</summary>
		bool OutsideLateralQuery(ColumnReferenceExpression c, string alias) =>
			LateralSpans.TryGetValue(alias, out var span) && c.ScriptTokenStream == Tokens && (c.FirstTokenIndex < span.queryFirst || c.FirstTokenIndex > span.queryLast);

		/// <summary>Alias, column names and SQL of an APPLY right side (a derived table or a table function).</summary>
		(string alias, List<string> columns, string query)? Lateral(TableReference second)
		{
			switch (second)
			{
				case QueryDerivedTable qd:
					{
						var spec = FirstSpecOf(qd.QueryExpression);
						var cols = qd.Columns.Count > 0 ? qd.Columns.Select(c => c.Value).ToList() : ApplyColumnNames(spec);
						if (cols == null) return null;
						var q = Emit(qd.QueryExpression);
						if (qd.Columns.Count > 0) q = "WITH \"__d\"(" + string.Join(", ", cols.Select(Quote)) + ") AS (" + q + ") SELECT * FROM \"__d\"";
						return (qd.Alias.Value, cols, q);
					}
				case InlineDerivedTable idt when idt.Columns.Count > 0:
					{
						// VALUES rows as one SELECT each, so they may read the columns of the row they are applied to.
						var cols = idt.Columns.Select(c => c.Value).ToList();
						var q = string.Join(" UNION ALL ", idt.RowValues.Select(r => "SELECT " + string.Join(", ", r.ColumnValues.Select((v, i) => Emit(v) + " AS " + Quote(cols[i])))));
						return (idt.Alias.Value, cols, q);
					}
				case SchemaObjectFunctionTableReference sf:
					{
						if (sf.SchemaObject.BaseIdentifier.Value.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase))
							return (sf.Alias?.Value ?? "STRING_SPLIT", new List<string> { "value", "ordinal" }, $"SELECT value AS \"value\", key + 1 AS \"ordinal\" FROM json_each(tsql_split_json({Args(sf.Parameters)}))");
						var cols = S.FunctionColumns(sf.SchemaObject);
						if (cols == null || !S.TryInlineFunction(sf.SchemaObject, sf.Parameters, this, out var q)) return null;
						return (sf.Alias?.Value ?? sf.SchemaObject.BaseIdentifier.Value, cols, q);
					}
			}
			return null;
		}

		static QuerySpecification FirstSpecOf(QueryExpression q) => q switch
		{
			QuerySpecification qs => qs,
			BinaryQueryExpression b => FirstSpecOf(b.FirstQueryExpression),
			QueryParenthesisExpression p => FirstSpecOf(p.QueryExpression),
			_ => null
		};

		/// <summary>Output column names of a query (null when it selects *).</summary>
		/// <summary>Output column names of an APPLY's query; a star over tables or views lists their columns.</summary>
		List<string> ApplyColumnNames(QuerySpecification spec)
		{
			if (spec == null) return null;
			var names = new List<string>();
			foreach (var e in spec.SelectElements)
			{
				if (e is SelectStarExpression star)
				{
					if (spec.FromClause == null) return null;
					var q = star.Qualifier?.Identifiers[^1].Value;
					foreach (var tr in FlattenRefs(spec.FromClause.TableReferences))
					{
						if (q != null && !string.Equals(Session.RefName(tr), q, StringComparison.OrdinalIgnoreCase)) continue;
						if (tr is not NamedTableReference nt) return null;
						var cols = S.OrderedColumns(S.TableName(nt.SchemaObject));
						if (cols.Count == 0) return null;
						names.AddRange(cols);
					}
					continue;
				}
				var one = ColumnNames(new QuerySpecification { SelectElements = { e } });
				if (one == null) return null;
				names.AddRange(one);
			}
			return names;
		}

		public static List<string> ColumnNames(QuerySpecification spec)
		{
			if (spec == null) return null;
			var names = new List<string>();
			foreach (var e in spec.SelectElements)
			{
				if (e is not SelectScalarExpression sse) return null;
				var n = sse.ColumnName?.Value ?? (sse.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers[^1].Value;
				if (n == null) return null;
				names.Add(n);
			}
			return names;
		}

		static IEnumerable<TableReference> FlattenRefs(IEnumerable<TableReference> refs)
		{
			foreach (var r in refs)
			{
				if (r is JoinTableReference j)
				{
					foreach (var x in FlattenRefs(new[] { j.FirstTableReference })) yield return x;
					foreach (var x in FlattenRefs(new[] { j.SecondTableReference })) yield return x;
				}
				else if (r is JoinParenthesisTableReference jp) foreach (var x in FlattenRefs(new[] { jp.Join })) yield return x;
				else yield return r;
			}
		}

		/// <summary>The APPLYs of the FROM clause of an UPDATE or DELETE (<paramref name="owner"/>), read by its SET and WHERE.</summary>
		public void RegisterLaterals(FromClause from, TSqlFragment owner)
		{
			LateralQuery = owner;
			RegisterLaterals(from);
		}

		void RegisterLaterals(FromClause from)
		{
			if (from == null) return;
			foreach (var tr in from.TableReferences) RegisterLaterals(tr);
		}

		void RegisterLaterals(TableReference tr)
		{
			if (tr is JoinTableReference j)
			{
				RegisterLaterals(j.FirstTableReference);
				RegisterLaterals(j.SecondTableReference);
				if (j is UnqualifiedJoin uj && uj.UnqualifiedJoinType is UnqualifiedJoinType.CrossApply or UnqualifiedJoinType.OuterApply)
				{
					var second = uj.SecondTableReference;
					List<string> cols = second switch
					{
						QueryDerivedTable qd => qd.Columns.Count > 0 ? qd.Columns.Select(c => c.Value).ToList() : ApplyColumnNames(FirstSpecOf(qd.QueryExpression)),
						InlineDerivedTable idt when idt.Columns.Count > 0 => idt.Columns.Select(c => c.Value).ToList(),
						SchemaObjectFunctionTableReference sf when sf.SchemaObject.BaseIdentifier.Value.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase) => new List<string> { "value", "ordinal" },
						SchemaObjectFunctionTableReference sf => S.FunctionColumns(sf.SchemaObject),
						_ => null
					};
					var alias = (second as TableReferenceWithAlias)?.Alias?.Value ?? (second as SchemaObjectFunctionTableReference)?.SchemaObject.BaseIdentifier.Value;
					if (cols != null && alias != null) { LateralAliases[alias] = cols; LateralSpans[alias] = (second.FirstTokenIndex, second.LastTokenIndex, LateralQuery.FirstTokenIndex, LateralQuery.LastTokenIndex); }
				}
			}
			else if (tr is JoinParenthesisTableReference jp) RegisterLaterals(jp.Join);
		}

		/// <summary>Result column hint of a select element expression.</summary>
		public SqlType Hint(ScalarExpression e)
		{
			switch (e)
			{
				case ParenthesisExpression p: return Hint(p.Expression);
				case UnaryExpression u: return Hint(u.Expression);
				case CastCall c: return SqlType.Parse(EmitRaw(c.DataType));
				case ConvertCall c: return SqlType.Parse(EmitRaw(c.DataType));
				case TryCastCall c: return SqlType.Parse(EmitRaw(c.DataType));
				case TryConvertCall c: return SqlType.Parse(EmitRaw(c.DataType));
				case VariableReference v: return S.VariableType(v.Name);
				case IntegerLiteral: return SqlType.Int;
				// Any string literal is hinted nvarchar(4000) here. SQL Server types 'abc' as
				// varchar(3) and N'abc' as nvarchar(3).
				case StringLiteral: return new SqlType(TypeKind.NVarChar, 4000);
				// Every parameterless call is hinted datetime, including CURRENT_USER,
				// SESSION_USER, SYSTEM_USER and USER, which SQL Server types as sysname text.
				case ParameterlessCall: return SqlType.DateTime;
				case SearchedCaseExpression sc: return sc.WhenClauses.Select(w => Hint(w.ThenExpression)).FirstOrDefault(t => t != null) ?? Hint(sc.ElseExpression);
				case SimpleCaseExpression sc2: return sc2.WhenClauses.Select(w => Hint(w.ThenExpression)).FirstOrDefault(t => t != null) ?? Hint(sc2.ElseExpression);
				case CoalesceExpression ce: return ce.Expressions.Select(Hint).FirstOrDefault(t => t != null);
				case GlobalVariableExpression g: return g.Name.ToUpperInvariant() is "@@ROWCOUNT" or "@@ERROR" or "@@TRANCOUNT" ? SqlType.Int : null;
				case FunctionCall f:
					switch (f.FunctionName.Value.ToUpperInvariant())
					{
						// SYSDATETIME and SYSUTCDATETIME are hinted datetime, where SQL Server
						// gives datetime2(7). DATEADD is always hinted datetime, while SQL Server
						// returns the type of its date argument, for example date for a date
						// column.
						case "GETDATE": case "GETUTCDATE": case "DATEADD": case "SYSDATETIME": case "SYSUTCDATETIME": return SqlType.DateTime;
						case "COUNT": case "LEN": case "DATEDIFF": case "CHARINDEX": case "DATEPART": case "YEAR": case "MONTH": case "DAY": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return SqlType.Int;
						case "COUNT_BIG": return SqlType.BigInt;
						case "NEWID": return SqlType.Guid;
						case "SCOPE_IDENTITY": return new SqlType(TypeKind.Decimal, 0, 38, 0);
						// SQL Server gives ISNULL the first argument's type: a column's or an aggregate's is left to the caller (AggregateHint).
						case "ISNULL": return Hint(f.Parameters[0]) ?? (f.Parameters[0] is ColumnReferenceExpression || f.Parameters[0] is FunctionCall { FunctionName.Value: var a } && a.ToUpperInvariant() is "SUM" or "AVG" or "MIN" or "MAX" ? null : Hint(f.Parameters[1]));
						case "MAX": case "MIN": return f.Parameters.Count == 1 ? Hint(f.Parameters[0]) : null;
					}
					return null;
			}
			return null;
		}

		string Query(QuerySpecification qs)
		{
			bool top = ReferenceEquals(qs, TopQuery);
			if (qs.ForClause is XmlForClause xml) return XmlPath(qs, xml);
			// FOR JSON and the other non-XML FOR clauses are refused with their keyword, e.g. 'FOR
			// JSON'. SQL Server formats the rows as JSON.
			if (qs.ForClause != null) throw Unsupported("FOR " + qs.ForClause.GetType().Name.Replace("ForClause", "").ToUpperInvariant());
			LateralQuery = qs;
			RegisterLaterals(qs.FromClause);
			var sb = new StringBuilder("SELECT ");
			if (qs.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
			var elements = new List<string>();
			int index = 0;
			foreach (var e in qs.SelectElements)
			{
				switch (e)
				{
					case SelectScalarExpression sse:
						{
							string name = sse.ColumnName?.Value;
							if (name == null && sse.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null) name = cr.MultiPartIdentifier.Identifiers[^1].Value;
							if (name == null && sse.Expression is VariableReference) name = null;
							var alias = name ?? "__col" + (unnamed++);
							elements.Add(Emit(sse.Expression) + " AS " + Quote(alias));
							if (top)
							{
								var h = Hint(sse.Expression) ?? AggregateHint(sse.Expression, qs.FromClause);
								if (h != null) Hints[alias] = h;
							}
							else if (name != null && !InnerHints.ContainsKey(alias) && (Hint(sse.Expression) ?? AggregateHint(sse.Expression, qs.FromClause)) is SqlType ih)
								InnerHints[alias] = ih;  // a derived table's or CTE's column, for an outer column of that name without a declared type
							break;
						}
					case SelectStarExpression star:
						if (star.Qualifier != null && LateralAliases.TryGetValue(star.Qualifier.Identifiers[^1].Value, out var lcols))
						{
							var la = star.Qualifier.Identifiers[^1].Value;
							elements.AddRange(lcols.Select(c => $"json_extract({Quote(la)}.value, {Lit("$.\"" + c + "\"")}) AS {Quote(c)}"));
							break;
						}
						if (star.Qualifier == null && LateralAliases.Count > 0)
						{
							// SELECT * over APPLY: each table's columns in turn, the APPLY side's from its JSON rows.
							foreach (var tr in FlattenRefs(qs.FromClause.TableReferences))
							{
								var ta = tr switch
								{
									NamedTableReference n => n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value,
									VariableTableReference v => v.Alias?.Value ?? v.Variable.Name,
									TableReferenceWithAlias w => w.Alias?.Value,
									_ => null
								} ?? (tr as SchemaObjectFunctionTableReference)?.SchemaObject.BaseIdentifier.Value;
								if (ta == null) throw Unsupported("SELECT * with APPLY over " + tr.GetType().Name);
								if (LateralAliases.TryGetValue(ta, out var lc)) elements.AddRange(lc.Select(c => $"json_extract({Quote(ta)}.value, {Lit("$.\"" + c + "\"")}) AS {Quote(c)}"));
								else elements.Add(Quote(ta) + ".*");
							}
							break;
						}
						elements.Add(star.Qualifier == null ? "*" : Quote(Qualifier(star.Qualifier.Identifiers[^1].Value)) + ".*");
						break;
					case SelectSetVariable sv:
						{
							var expr = Emit(sv.Expression);
							if (sv.AssignmentKind == AssignmentKind.AddEquals) expr = $"tsql_add({Var(sv.Variable.Name)}, {expr})";
							else if (sv.AssignmentKind != AssignmentKind.Equals) throw Unsupported("compound assignment " + sv.AssignmentKind);
							elements.Add(expr + " AS " + Quote("__set" + index));
							if (top)
							{
								var h = Hint(sv.Expression);
								if (h != null) Hints["__set" + index] = h;
							}
							break;
						}
					default: throw Unsupported(e.GetType().Name);
				}
				index++;
			}
			if (ExtraColumns.TryGetValue(qs, out var extra)) elements.Add(extra);
			sb.Append(string.Join(", ", elements));
			if (qs.FromClause != null) sb.Append(' ').Append(Emit(qs.FromClause));
			if (qs.WhereClause != null) sb.Append(' ').Append(Emit(qs.WhereClause));
			if (qs.GroupByClause != null) sb.Append(' ').Append(Emit(qs.GroupByClause));
			if (qs.HavingClause != null) sb.Append(' ').Append(Emit(qs.HavingClause));
			if (qs.OrderByClause != null) sb.Append(' ').Append(Emit(qs.OrderByClause));
			// TOP 100 PERCENT is dropped as a no-op. Any other TOP ... PERCENT is refused here,
			// whereas SQL Server returns that share of the rows, rounded up.
			if (qs.TopRowFilter != null && qs.TopRowFilter.Percent && EmitRaw(qs.TopRowFilter.Expression).Trim('(', ')', ' ') == "100") { }
			else if (qs.TopRowFilter != null)
			{
				if (qs.TopRowFilter.Percent) throw Unsupported("TOP ... PERCENT");
				sb.Append(" LIMIT ").Append(Emit(qs.TopRowFilter.Expression));
				if (qs.OffsetClause != null) throw Unsupported("TOP with OFFSET");
			}
			else if (qs.OffsetClause != null) sb.Append(' ').Append(Special(qs.OffsetClause));
			return sb.ToString();
		}

		/// <summary>SUM/MIN/MAX/AVG of a column (also inside ISNULL/COALESCE) keeps the column's type, as on SQL Server.</summary>
		SqlType AggregateHint(ScalarExpression e, FromClause from)
		{
			bool wrapped = false;
			while (true)
			{
				if (e is ParenthesisExpression p) { e = p.Expression; continue; }
				if (e is UnaryExpression u) { e = u.Expression; wrapped = true; continue; }
				if (e is FunctionCall f && f.FunctionName.Value.Equals("ISNULL", StringComparison.OrdinalIgnoreCase) && f.Parameters.Count == 2) { e = f.Parameters[0]; wrapped = true; continue; }
				if (e is CoalesceExpression ce && ce.Expressions.Count > 0) { e = ce.Expressions[0]; wrapped = true; continue; }
				break;
			}
			if (e is SearchedCaseExpression sc)
				return sc.WhenClauses.Select(w => AggregateHint(w.ThenExpression, from)).FirstOrDefault(t => t != null) ?? (sc.ElseExpression == null ? null : AggregateHint(sc.ElseExpression, from));
			if (from != null && wrapped && e is ColumnReferenceExpression bare && bare.ColumnType == ColumnType.Regular)
			{
				// a column inside ISNULL/COALESCE or ~ keeps its declared type
				try
				{
					var bareDecl = S.DeclaredTypeOf($"SELECT {Emit(bare)} {Emit(from)} LIMIT 0");
					return bareDecl == null ? null : SqlType.Parse(bareDecl);
				}
				catch (SqlError) { return null; }
			}
			if (from == null || e is not FunctionCall fc || fc.Parameters.Count != 1 || fc.Parameters[0] is not ColumnReferenceExpression col || col.ColumnType != ColumnType.Regular) return null;
			var name = fc.FunctionName.Value.ToUpperInvariant();
			if (name is not ("SUM" or "MIN" or "MAX" or "AVG")) return null;
			try
			{
				var decl = S.DeclaredTypeOf($"SELECT {Emit(col)} {Emit(from)} LIMIT 0");
				var t = decl == null ? null : SqlType.Parse(decl);
				if (t == null) return null;
				if (name == "SUM" && t.Kind is TypeKind.TinyInt or TypeKind.SmallInt) return SqlType.Int;
				if (name == "SUM" && t.Kind == TypeKind.Decimal) return new SqlType(TypeKind.Decimal, 0, 38, t.Scale);
				// Apart from the SUM rules above, the column's own type is kept. So AVG of a
				// tinyint or smallint column is hinted tinyint or smallint, and AVG of
				// decimal(10,2) stays decimal(10,2). SQL Server gives int and decimal(38,6)
				// respectively.
				return t.Kind == TypeKind.Bit && name is "SUM" or "AVG" ? null : t;
			}
			catch (SqlError) { return null; }
		}

		string XmlPath(QuerySpecification qs, XmlForClause xml)
		{
			string path = null, root = null;
			foreach (var o in xml.Options)
			{
				if (o.OptionKind == XmlForClauseOptions.Path) path = o.Value?.Value ?? "row";
				else if (o.OptionKind == XmlForClauseOptions.Root) root = o.Value?.Value ?? "root";
				else if (o.OptionKind is XmlForClauseOptions.Type or XmlForClauseOptions.Elements or XmlForClauseOptions.ElementsXsiNil) { }
				else throw Unsupported("FOR XML option " + o.OptionKind);
			}
			if (path == null) throw Unsupported("FOR XML without PATH");
			LateralQuery = qs;
			RegisterLaterals(qs.FromClause);
			var attrs = new List<string>();
			var parts = new List<string>();
			foreach (var e in qs.SelectElements)
			{
				if (e is not SelectScalarExpression sse) throw Unsupported("FOR XML PATH with " + e.GetType().Name);
				var name = sse.ColumnName?.Value;
				if (name == null && sse.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null) name = cr.MultiPartIdentifier.Identifiers[^1].Value;
				var raw = Emit(sse.Expression);
				var v = IsXml(sse.Expression) ? raw : $"tsql_xml_escape({raw})";
				if (name != null && name.StartsWith("@"))
					attrs.Add($"CASE WHEN {v} IS NULL THEN '' ELSE ' {name.Substring(1)}=\"' || replace({v}, '\"', '&quot;') || '\"' END");
				else if (name == null || name == "text()" || name == "*" || name == "data()") parts.Add($"ifnull({v}, '')");
				else parts.Add($"CASE WHEN {v} IS NULL THEN '' ELSE '<{name}>' || {v} || '</{name}>' END");
			}
			var content = parts.Count > 0 ? string.Join(" || ", parts) : "''";
			string row;
			if (path.Length > 0)
			{
				var open = attrs.Count > 0 ? $"'<{path}' || {string.Join(" || ", attrs)} || '>'" : $"'<{path}>'";
				row = $"{open} || {content} || '</{path}>'";
			}
			else row = content;
			var sb = new StringBuilder("SELECT ").Append(row).Append(" AS \"__x\"");
			if (qs.FromClause != null) sb.Append(' ').Append(Emit(qs.FromClause));
			if (qs.WhereClause != null) sb.Append(' ').Append(Emit(qs.WhereClause));
			if (qs.GroupByClause != null) sb.Append(' ').Append(Emit(qs.GroupByClause));
			if (qs.HavingClause != null) sb.Append(' ').Append(Emit(qs.HavingClause));
			if (qs.OrderByClause != null) sb.Append(' ').Append(Emit(qs.OrderByClause));
			if (qs.TopRowFilter != null) sb.Append(" LIMIT ").Append(Emit(qs.TopRowFilter.Expression));
			var all = "SELECT group_concat(\"__x\", '') FROM (" + sb + ")";
			if (root != null) all = $"SELECT '<{root}>' || ifnull(({all}), '') || '</{root}>'";
			return all;
		}

		/// <summary>Expressions that already give XML (nested FOR XML, xml-typed functions and casts) are not escaped again.</summary>
		bool IsXml(ScalarExpression e) => e switch
		{
			ParenthesisExpression p => IsXml(p.Expression),
			ScalarSubquery sq => FirstSpecOf(sq.QueryExpression)?.ForClause is XmlForClause,
			CastCall c => EmitRaw(c.DataType).Equals("xml", StringComparison.OrdinalIgnoreCase),
			ConvertCall c => EmitRaw(c.DataType).Equals("xml", StringComparison.OrdinalIgnoreCase),
			FunctionCall f when f.CallTarget is MultiPartIdentifierCallTarget mp => S.FunctionReturnsXml(mp.MultiPartIdentifier.Identifiers[^1].Value + "." + f.FunctionName.Value),
			SearchedCaseExpression sc => sc.WhenClauses.Any(w => IsXml(w.ThenExpression)),
			_ => false
		};
	}

	public sealed class NotSupported : SqlError
	{
		public NotSupported(string what) : base(40517, $"'{what}' is not supported by the SQL Server stand-in (SQLite).", 16) { }
	}
}
