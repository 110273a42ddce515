/*
 * Turns one grid column's filter text into a parenthesized SQL condition string, rendered against
 * a Dapper parameter set. The constructor first substitutes filter variables. Parse then tokenizes
 * the text and walks it by recursive descent: ParseFilter reads one term and chains any following
 * And/Or terms to the right. It hands parentheses, Not and comparison operators to their own
 * methods, which call ParseValue for typed values. These methods share the current token, the
 * running _index counter and the depth checker. If parsing fails or text is left over, the whole
 * filter becomes a LIKE match, or a no-match condition on date columns, and hitting the recursion
 * limit is logged and yields a match-all condition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Dapper;
using AuditLog = Mimerex.API.Common.AuditLog;
using Mimerex.WebApp.Infrastructure.Exceptions;
using System.Globalization;

namespace Mimerex.WebApp.Models.Grid.Filter
{
	/// <summary>
	/// Thrown by the parse steps when a token is missing or does not fit the column type; Parse
	/// catches it along with every other exception and falls back.
	/// </summary>
	public class FilterFormatException : Exception
	{
		public FilterFormatException() : base() { }
	}

	public class Parser
	{
		/// <summary>
		/// Counts nesting depth across the parse methods and throws RecursionThresholdException
		/// once the depth reaches the limit read from DbProperty.GridFilterRecursionLimit when the
		/// checker is created. With a limit of 3, the third IncrementDepth without a matching
		/// DecrementDepth throws.
		/// </summary>
		private class RecursionErrorChecker
		{
			private int CurrentDepth;
			public int MaxAllowedRecursion { get; } = DbProperty.GridFilterRecursionLimit;

			public void IncrementDepth()
			{
				CurrentDepth++;
				if (CurrentDepth >= MaxAllowedRecursion)
					throw new RecursionThresholdException();
			}

			public void DecrementDepth()
			{
				CurrentDepth--;
			}
		}

		private const int nowFilterHoursTolerance = 1; //+- hours around provided time

		public ColumnDefinition Column { get; private set; }
		private string _filter;
		private bool _isExactMatch;
		private string _whereCondition = null;
		private Dictionary<string, string> _gridAdditionalData;
		/// <summary>
		/// Token under the cursor, shared by all parse methods; each method leaves it on the first
		/// token it did not consume, and null is treated as no more input.
		/// </summary>
		private Token _current;
		/// <summary>
		/// Grows by one on each ParseFilter call and is passed to every expression built; Parse
		/// does not reset it.
		/// </summary>
		private int _index = 0;
		private RecursionErrorChecker recursionChecker;

		public Parser(ColumnDefinition column, string filter, bool isExactMatch, Dictionary<string, string> gridAdditionalData = null)
		{
			Column = column;
			_filter = filter;
			_isExactMatch = isExactMatch;
			_gridAdditionalData = gridAdditionalData;
			if ((column.Flags & ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables) == ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables)
			{
				if (_filter.Contains("@me"))
				{
					// The value is wrapped in double quotes, the same form InnerValue strips when
					// reading an exact value.
					_filter = _filter.Replace("@me", '"' + PersonPrincipal.CurrentPerson.sPerson + '"');
					if (DbProperty.WebApp_TicketsGrid_Optimize)
					{
						// Forcing _isExactMatch to true affects every LikeExpression and
						// NotLikeExpression built later, including the fallback in Parse.
						_isExactMatch = true;
					}
				}
				else if (_filter.Contains("@objectName") || _filter.Contains("@objectPathName"))
				{
					if (_gridAdditionalData != null)
					{
						// onlyName is true whenever @objectName appears, so if both variables are
						// present only @objectName is replaced.
						bool onlyName = _filter.Contains("@objectName");
						// objectId wins over nodeId; each must parse as an integer greater than
						// zero, otherwise nothing is substituted and the variable text stays in
						// the filter.
						if (_gridAdditionalData.TryGetValue("objectId", out string strObjectId) && int.TryParse(strObjectId, out int objectId) && objectId > 0)
						{
							ReplaceFilterVariableWithObjectNameAndPath(objectId, onlyName);
						}
						else if (_gridAdditionalData.TryGetValue("nodeId", out string strNodeId) && int.TryParse(strNodeId, out int nodeId) && nodeId > 0)
						{
							ReplaceFilterVariableWithObjectNameAndPath(nodeId, onlyName);
						}
					}
				}
			}
		}


		/// <summary>
		/// Looks up the object for the current person and replaces the variable with its quoted
		/// name, or with path and name joined by a slash: txtPath "A/B" and txtName "C" give
		/// "A/B/C", and an empty path gives just "C". If the lookup returns null the filter is left
		/// unchanged.
		/// </summary>
		private void ReplaceFilterVariableWithObjectNameAndPath(int objectId, bool onlyName)
		{
			var node = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, objectId);
			if (node != null)
			{
				if (onlyName)
					_filter = _filter.Replace("@objectName", '"' + node.txtName + '"');
				else
					_filter = _filter.Replace("@objectPathName", '"' + (string.IsNullOrEmpty(node.txtPath) ? "" : (node.txtPath + "/")) + node.txtName + '"');
			}
		}

		/// <summary>
		/// Success needs both an expression and a tokenizer at EOF. Leftover tokens mean the
		/// grammar did not cover the whole text, so the entire filter, with variables already
		/// substituted, is matched as a LIKE instead.
		/// </summary>
		public string Parse(DynamicParameters parameters)
		{
			Tokenizer t = new Tokenizer(_filter, Column.DbType);
			t.Reset();

			// A fresh checker per call keeps the depth at zero even if an earlier call stopped
			// mid-recursion by throwing.
			recursionChecker = new();
			try
			{
				_current = t.GetNext(move: true);
				WhereExpression e = ParseFilter(t);

				if (e != null && t.EOF)
				{
					// A LIKE result on a date column is replaced by (0=1), which matches no rows.
					if (e is LikeExpression && IsDateOrDateTime(Column.DbType))
					{
						_whereCondition = "(0=1)";
					}
					else
					{
						_whereCondition = '(' + e.Render(parameters) + ')';
					}
				}
				else
				{
					if (!t.EOF)
					{
						if (IsDateOrDateTime(Column.DbType))
						{
							_whereCondition = "(0=1)";
						}
						else
						{
							_whereCondition = '(' + new LikeExpression(Column, _filter, _isExactMatch, true, _index, Column.DbType).Render(parameters) + ')';
						}
					}
				}
			}
			catch (RecursionThresholdException)
			{
				// Nesting past the limit is logged and answered with (1=1), so the column is
				// effectively not filtered.
				LogRecursionError(recursionChecker.MaxAllowedRecursion, _filter);
				_whereCondition = "(1=1)";
			}
			catch
			{
				// Any other failure, such as a type-mismatch FilterFormatException or a number
				// parse error, takes the same fallback as leftover tokens.
				if (IsDateOrDateTime(Column.DbType))
				{
					_whereCondition = "(0=1)";
				}
				else
				{
					_whereCondition = '(' + new LikeExpression(Column, _filter, _isExactMatch, true, _index, Column.DbType).Render(parameters) + ')';
				}
			}
			return _whereCondition;
		}

		private bool IsDateOrDateTime(DbType dbType)
		{
			return dbType == DbType.DateTime || dbType == DbType.Date;
		}

		/// <summary>
		/// Parses one term starting at _current. If an Or or And follows, it consumes that token
		/// and parses the rest recursively as the right operand. Chains therefore nest to the right
		/// with no precedence between the two: a AND b OR c becomes a AND (b OR c).
		/// </summary>
		private WhereExpression ParseFilter(Tokenizer t)
		{
			if (t == null)
				throw new FilterFormatException();

			if (_current == null)
				throw new FilterFormatException();

			_index += 1;

			WhereExpression e1 = null;
			recursionChecker.IncrementDepth();
			// Each literal token must fit the column's DbType, and a mismatch throws so Parse
			// falls back. A bare literal means equality, except strings, which become LIKE
			// matches.
			switch (_current.Type)
			{
				case TokenType.IntValue:
					if (Column.DbType == DbType.Int32)
					{
						e1 = new OperatorExpression(Column, new Token(TokenType.Equal), int.Parse(_current.Value.Trim()), _index, DbType.Int32);
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.FloatValue:
					if (Column.DbType == DbType.Double)
					{
						// Unlike the exact-value branch, this parse uses the thread's current
						// culture, not the person's locale.
						e1 = new OperatorExpression(Column, new Token(TokenType.Equal), double.Parse(_current.Value.Trim()).ToLocalizedString(Column.Precision), _index, DbType.Double);
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.DateTime:
					if (IsDateOrDateTime(Column.DbType))
					{
						e1 = new OperatorDateTimeExpression(Column, new Token(TokenType.Equal), new DateTimeValueExpression(Column, _current.Value), _index);
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.StringValue:
					if (Column.DbType == DbType.String)
					{
						e1 = new LikeExpression(Column, _current.Value, _isExactMatch, true, _index);
						_current = t.GetNext(move: true);
					}
					else
					{
						e1 = new LikeExpression(Column, _current.Value, _isExactMatch, true, _index, Column.DbType);
						_current = t.GetNext(move: true);
					}
					break;
				case TokenType.Now:
					if (IsDateOrDateTime(Column.DbType))
					{
						// A bare now is a window rather than a point: with Increment 0 the bounds
						// use offsets -1 and +1, and with Increment 2 they use 1 and 3. The lower
						// bound post-increments _index, so the two bounds get different indexes.
						e1 = new LogicalExpression(Column,
							new OperatorDateTimeExpression(Column, new Token(TokenType.GreaterEqual), DateTimeValueExpression.Now(Column, -nowFilterHoursTolerance + _current.Increment), _index++),
							new OperatorDateTimeExpression(Column, new Token(TokenType.LessEqual), DateTimeValueExpression.Now(Column, nowFilterHoursTolerance + _current.Increment), _index),
							new Token(TokenType.And));
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.Today:
					if (IsDateOrDateTime(Column.DbType))
					{
						e1 = new OperatorDateTimeExpression(Column, new Token(TokenType.Equal), DateTimeValueExpression.Today(Column, _current.Increment), _index);
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.ExactValue:
					// The quoted value is tried as int, string, 0/1 boolean, date and
					// person-locale double, in that order, according to the column type; if none
					// fits, it becomes a LIKE. For example "12" on an Int32 column is an equality,
					// while "1x" on the same column ends as a LIKE.
					if (Column.DbType == DbType.Int32 && int.TryParse(InnerValue(_current.Value), out _))
					{
						e1 = new OperatorExpression(Column, new Token(TokenType.Equal), int.Parse(InnerValue(_current.Value)), _index, DbType.Int32);
						_current = t.GetNext(move: true);
					}
					else if (Column.DbType == DbType.String)
					{
						e1 = new LikeExpression(Column, InnerValue(_current.Value), _isExactMatch, false, _index, DbType.String);
						_current = t.GetNext(move: true);
					}
					else if (Column.DbType == DbType.Boolean && (InnerValue(_current.Value) == "1" || InnerValue(_current.Value) == "0"))
					{
						e1 = new OperatorExpression(Column, new Token(TokenType.Equal), InnerValue(_current.Value) != "0", _index, DbType.Boolean);
						_current = t.GetNext(move: true);
					}
					else if (IsDateOrDateTime(Column.DbType) && DateTimeValueExpression.TryParse(InnerValue(_current.Value), out DateTimeValueExpression dve) && IsDateOrDateTime(dve.OutputType))
					{
						e1 = new OperatorDateTimeExpression(Column, new Token(TokenType.Equal), dve, _index);
						_current = t.GetNext(move: true);
					}
                    else if (Column.DbType == DbType.Double && double.TryParse(InnerValue(_current.Value), NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out double d))
                    {
                        e1 = new OperatorExpression(Column, new Token(TokenType.Equal), d.ToLocalizedString(Column.Precision), _index, DbType.Double);
						_current = t.GetNext(move: true);
                    }
					else
					{
						e1 = new LikeExpression(Column, InnerValue(_current.Value), _isExactMatch, false, _index, Column.DbType);
						_current = t.GetNext(move: true);
					}
					break;
				case TokenType.Yes:
					if (Column.DbType == DbType.Boolean)
					{
						e1 = new OperatorExpression(Column, new Token(TokenType.Equal), true, _index, DbType.Boolean);
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.No:
					if (Column.DbType == DbType.Boolean)
					{
						e1 = new OperatorExpression(Column, new Token(TokenType.Equal), false, _index, DbType.Boolean);
						_current = t.GetNext(move: true);
					}
					else
						throw new FilterFormatException();
					break;
				case TokenType.NullValue:
					// null is accepted for every column type and becomes an equality with null.
					e1 = new OperatorExpression(Column, new Token(TokenType.Equal), null, _index, Column.DbType);
					_current = t.GetNext(move: true);
					break;
				case TokenType.LParenthesis:
					e1 = ParseParanthesis(t);
					break;
				case TokenType.Not:
					e1 = ParseNot(t);
					break;
				case TokenType.Less:
				case TokenType.Greater:
				case TokenType.LessEqual:
				case TokenType.GreaterEqual:
				case TokenType.Equal:
				case TokenType.NotEqual:
					e1 = ParseUnaryOperator(t);
					break;
			}

			// Only a token type without a case, such as a stray And or closing parenthesis, leaves
			// e1 null here.
			if (e1 == null)
				throw new FilterFormatException();

			if (_current == null)
			{
				recursionChecker.DecrementDepth();
				return e1;
			}
			else if (_current.Type == TokenType.Or || _current.Type == TokenType.And)
			{
				Token logicop = _current;
				_current = t.GetNext(move: true);

				WhereExpression e1Next = e1;
				WhereExpression e2 = ParseFilter(t);
				recursionChecker.DecrementDepth();
				return new LogicalExpression(Column, e1Next, e2, logicop);
			}
			else
			{
				recursionChecker.DecrementDepth();
				return e1;
			}
		}

		private WhereExpression ParseFilterNext(Tokenizer t)
		{
			if (_current == null)
				throw new FilterFormatException();

			if (_current.Type != TokenType.Or && _current.Type != TokenType.And)
				throw new FilterFormatException();
			recursionChecker.IncrementDepth();
			_current = t.GetNext(move: true);
			WhereExpression e1 = ParseFilter(t);

			_current = t.GetNext(move: true);
			if (_current != null)
			{
				if (_current.Type == TokenType.Or || _current.Type == TokenType.And)
				{
					Token logicop = _current;
					WhereExpression e2 = ParseFilterNext(t);
					recursionChecker.DecrementDepth();
					return new LogicalExpression(Column, e1, e2, logicop);
				}
			}
			recursionChecker.DecrementDepth();
			return e1;
		}

		/// <summary>
		/// The filter after Not is parsed by ParseFilter, which chains And/Or, so the negation
		/// covers the rest of the chain: not a and b negates (a and b). The negated expression must
		/// report a Boolean OutputType.
		/// </summary>
		private WhereExpression ParseNot(Tokenizer t)
		{
			if (_current == null)
				throw new FilterFormatException();

			if (_current.Type != TokenType.Not)
				throw new FilterFormatException();
			recursionChecker.IncrementDepth();
			_current = t.GetNext(move: true);
			WhereExpression e = ParseFilter(t);
			if (e == null)
				throw new FilterFormatException();

			if (e.OutputType != DbType.Boolean)
				throw new FilterFormatException();
			recursionChecker.DecrementDepth();
			return new NotExpression(Column, e);
		}

		/// <summary>
		/// Parses an inner filter between parentheses and wraps it in a CompositeExpression; a
		/// missing closing parenthesis throws.
		/// </summary>
		private WhereExpression ParseParanthesis(Tokenizer t)
		{
			if (_current == null)
				throw new FilterFormatException();

			if (_current.Type != TokenType.LParenthesis)
				throw new FilterFormatException();
			recursionChecker.IncrementDepth();
			_current = t.GetNext(move: true);
			WhereExpression e = ParseFilter(t);

			if (_current == null)
				throw new FilterFormatException();

			if (_current.Type != TokenType.PParenthesis)
				throw new FilterFormatException();

			Token pparenthesis = _current;
			// The stream position is saved while the closing parenthesis is current, so it can be
			// restored below.
			int pparenthesisIndex = t.ss.Index;

			_current = t.GetNext(move: true);

			if (_current != null)
			{
				// If a plain string follows, the stream is rewound and the closing parenthesis is
				// made current again, leaving the string unconsumed for the caller.
				if (_current.Type == TokenType.StringValue)
				{
					t.ss.SetIndex(pparenthesisIndex);
					_current = pparenthesis;
				}
			}

			recursionChecker.DecrementDepth();
			return new CompositeExpression(Column, e);
		}

		/// <summary>
		/// Handles a comparison operator followed by a value that may be wrapped in any number of
		/// parentheses, which must be closed in equal number. For example, &gt; ((5)) skips two
		/// opening tokens, reads 5, then requires two closing ones. The value's type then picks the
		/// expression built.
		/// </summary>
		private WhereExpression ParseUnaryOperator(Tokenizer t)
		{
			if (_current == null)
				throw new FilterFormatException();
			recursionChecker.IncrementDepth();

			Token opType = _current;
			_current = t.GetNext(move: true);

			int parenthesisCount = 0;

			while (_current.Type == TokenType.LParenthesis)
			{
				_current = t.GetNext(move: true);
				parenthesisCount++;
			}

			// On a date column, = now and <> now go through ParseFilter so that now becomes the
			// tolerance window; other operators take now as a single point through ParseValue.
			WhereExpression e = IsDateOrDateTime(Column.DbType) && _current.Type == TokenType.Now ? (opType.Type == TokenType.Equal || opType.Type == TokenType.NotEqual ? ParseFilter(t) : ParseValue(t)) : ParseValue(t);
			while (parenthesisCount > 0)
			{
				if (_current.Type != TokenType.PParenthesis)
					throw new FilterFormatException();
				_current = t.GetNext(move: true);
				parenthesisCount--;
			}

			recursionChecker.DecrementDepth();
			if (e == null)
				throw new FilterFormatException();
			if (e is ValueExpression<int> nvei)
			{
				return new OperatorExpression(Column, opType, nvei.TokenValue, _index, DbType.Int32);
			}
			else if (e is ValueExpression<double> nved)
			{
				return new OperatorExpression(Column, opType, nved.TokenValue, _index, DbType.Double);
			}
			else if (e is ValueExpression<string> nves)
			{
				// Strings compare directly when exact or when the operator is an ordering;
				// otherwise = becomes LIKE and any other operator, such as <> abc, becomes NOT
				// LIKE.
				if (nves.Exact || opType.Type == TokenType.Greater || opType.Type == TokenType.GreaterEqual || opType.Type == TokenType.Less || opType.Type == TokenType.LessEqual)
					return new OperatorExpression(Column, opType, nves.TokenValue, _index, DbType.String);
				else if (opType.Type == TokenType.Equal)
					return new LikeExpression(Column, nves.TokenValue, _isExactMatch, true, _index);
				else
					return new NotLikeExpression(Column, nves.TokenValue, _isExactMatch, true, _index);
			}
			else if (e is ValueExpression<bool> nveb)
			{
				return new OperatorExpression(Column, opType, nveb.TokenValue, _index, DbType.Boolean);
			}
			else if (e is DateTimeValueExpression nvedt)
			{
				return new OperatorDateTimeExpression(Column, opType, nvedt, _index);
			}
			else if (e is ValueExpression<object> nveo)
			{
				// A null value pairs only with = or <>.
				if (opType.Type != TokenType.Equal && opType.Type != TokenType.NotEqual)
					throw new FilterFormatException();
				return new OperatorExpression(Column, opType, null, _index, Column.DbType);
			}
			else if (e is LogicalExpression nvelo)
			{
				return new OperatorExpression(Column, opType, nvelo, _index, Column.DbType);
			}
			else
			{
				throw new FilterFormatException();
			}
		}

		/// <summary>
		/// Converts the current token into a typed value for ParseUnaryOperator and advances one
		/// token. The checks mirror ParseFilter, but a plain string is marked not exact while int,
		/// double, bool, null and exact-string values are marked exact. An exact value that fits no
		/// column type throws instead of becoming a LIKE.
		/// </summary>
		private WhereExpression ParseValue(Tokenizer t)
		{
			if (_current == null)
				throw new FilterFormatException();

			WhereExpression e = null;

			switch (_current.Type)
			{
				case TokenType.IntValue:
					if (Column.DbType == DbType.Int32)
						e = new ValueExpression<int>(Column, int.Parse(_current.Value), true);
					else
						throw new FilterFormatException();
					break;
				case TokenType.FloatValue:
					if (Column.DbType == DbType.Double)
						e = new ValueExpression<double>(Column, double.Parse(_current.Value, NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId())), true);
					else
						throw new FilterFormatException();
					break;
				case TokenType.StringValue:
					if (Column.DbType == DbType.String)
						e = new ValueExpression<string>(Column, _current.Value, false);
					else
						throw new FilterFormatException();
					break;
				case TokenType.DateTime:
					if (IsDateOrDateTime(Column.DbType))
						e = new DateTimeValueExpression(Column, _current.Value);
					else
						throw new FilterFormatException();
					break;
				case TokenType.Now:
					if (IsDateOrDateTime(Column.DbType))
						e = DateTimeValueExpression.Now(Column, _current.Increment);
					else
						throw new FilterFormatException();
					break;
				case TokenType.Today:
					if (IsDateOrDateTime(Column.DbType))
						e = DateTimeValueExpression.Today(Column, _current.Increment);
					else
						throw new FilterFormatException();
					break;
				case TokenType.ExactValue:
					if (Column.DbType == DbType.Int32 && int.TryParse(InnerValue(_current.Value), out _))
						e = new ValueExpression<int>(Column, int.Parse(InnerValue(_current.Value)), true);
					else if (Column.DbType == DbType.String)
						e = new ValueExpression<string>(Column, InnerValue(_current.Value), true);
					else if (Column.DbType == DbType.Boolean && (InnerValue(_current.Value) == "1" || InnerValue(_current.Value) == "0"))
						e = new ValueExpression<bool>(Column, InnerValue(_current.Value) != "0", true);
					else if (IsDateOrDateTime(Column.DbType) && DateTimeValueExpression.TryParse(InnerValue(_current.Value), out DateTimeValueExpression dve) && IsDateOrDateTime(dve.OutputType))
						e = dve;
					else if (Column.DbType == DbType.Double && double.TryParse(InnerValue(_current.Value), NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out double d))
						e = new ValueExpression<double>(Column, d, true);
					else
						throw new FilterFormatException();
					break;
				case TokenType.Yes:
					if (Column.DbType == DbType.Boolean)
						e = new ValueExpression<bool>(Column, true, true);
					else
						throw new FilterFormatException();
					break;
				case TokenType.No:
					if (Column.DbType == DbType.Boolean)
						e = new ValueExpression<bool>(Column, false, true);
					else
						throw new FilterFormatException();
					break;
				case TokenType.NullValue:
					e = new ValueExpression<object>(Column, null, true);
					break;
				default:
					throw new FilterFormatException();
			}
			if (e == null)
				throw new FilterFormatException();

			_current = t.GetNext(move: true);
			return e;
		}

		/// <summary>
		/// Drops the first and last characters when the value starts with a double quote, so "abc"
		/// gives abc; unquoted text comes back unchanged. The last character is removed without
		/// checking that it is a quote.
		/// </summary>
		private string InnerValue(string exactValue)
		{
			if (!exactValue.StartsWith("\""))
				return exactValue;
			return exactValue.Substring(1, exactValue.Length - 2);
		}

		/// <summary>
		/// Logs an error event through the tenant diagnostics NLog logger, with the limit in the
		/// message and the database, user login, computer name and filter text attached as
		/// properties.
		/// </summary>
		private void LogRecursionError(int recLimit, string filterText)
		{
			var ent = AuditLog.CreateSystemBlockModel();

			var structuredData = new List<KeyValuePair<string, string>>() {
				new("Database", ent.DatabaseName),
				new("User", ent.CurrentUserLogin),
				new("PC", ent.ComputerName),
				new("Filter", filterText)};
#pragma warning disable CA2254 // Template should be a static expression
			global::NLog.ILoggerExtensions.ForErrorEvent(API.Internal.TenantDiagnosticsLog.Get()).Message($"Filter recursion limit ({recLimit}) exceeded!").Properties(structuredData.Select(p => new KeyValuePair<string, object>(p.Key, p.Value))).Log();
#pragma warning restore CA2254 // Template should be a static expression
		}
	}
}
