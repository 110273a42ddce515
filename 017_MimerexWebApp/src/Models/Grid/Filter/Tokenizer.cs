/*
 * Splits a grid column's filter text into tokens and turns parsed filter expressions into SQL
 * WHERE fragments that add their values as Dapper parameters. A Tokenizer reads the text through a
 * StringStream, and its type hint decides which comparison operators and literal kinds are
 * recognised. TokenEnumerator pulls tokens by calling GetNext until it returns null. The stream
 * stays null until Reset runs, so Reset must be called on the tokenizer or the enumerator before
 * the first token is read. The WhereExpression subclasses each render one node; operator nodes
 * name their parameters from the column's ParamName and an index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Grid.Filter
{
	/// <summary>
	/// Enumerable source of tokens; all reading state lives in ss, so every enumerator made from
	/// one instance advances the same position.
	/// </summary>
	public class Tokenizer : IEnumerable<Token>
	{
        /// <summary>
        /// Built once on first use and shared by all instances; ExecutionAndPublication lets only
        /// one thread construct each holder.
        /// </summary>
        private static Lazy<LogicalRegexes> _logicalRegexes = new Lazy<LogicalRegexes>(System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        private static Lazy<YesNoRegexes> _yesNoRegexes = new Lazy<YesNoRegexes>(System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        private static Lazy<DateTimeRegexes> _dateTimeRegexes = new Lazy<DateTimeRegexes>(System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        private class LogicalRegexes
        {
            /// <summary>
            /// The after group must see a space, an operator character, a parenthesis or the end,
            /// so "orange" fails here and is not read as "or" plus "ange". The after character is
            /// matched but not consumed.
            /// </summary>
            public readonly Regex OrRegex = new Regex(@"^(?<value>or)(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
            public readonly Regex NotRegex = new Regex(@"^(?<value>not)(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
            public readonly Regex AndRegex = new Regex(@"^(?<value>and)(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
        }

        private class YesNoRegexes
        {
            public readonly Regex YesRegex = new Regex(@"^(?<value>yes)(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
            public readonly Regex NoRegex = new Regex(@"^(?<value>no)(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
        }

        private class DateTimeRegexes
        {
            public readonly Regex NowRegex = new Regex(@"^(?<value>@now)(?<increment>\s*[\+\-–]\s*\d+)?(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
            public readonly Regex TodayRegex = new Regex(@"^(?<value>@today)(?<increment>\s*[\+\-–]\s*\d+)?(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A digit run followed by a comma or dot and more digits; the rest group requires a
        /// non-digit or the end, so "12.5x" yields "12.5".
        /// </summary>
        private static Regex FloatRegex = new Regex(@"^(?<value>[0-9]+[,\.][0-9]+)(?<rest>[^0-9]|$)");
        private static Regex NumberRegex = new Regex(@"^(?<value>[0-9]+)(?<rest>[^0-9]|$)");
        private static Regex StringRegex = new Regex(@"^[^\(\)<>=!]+");
        /// <summary>
        /// Lazily matches up to the first closing quote that is not preceded by a backslash, so
        /// "a\"b" is read as one value.
        /// </summary>
        private static Regex QuotedStringRegex = new Regex(@"^""(?<value>(?:[^\\""]|\\""|\\)*?)""");
        /// <summary>
        /// Finds where an unquoted value ends: at a parenthesis (with the spaces before it) or at a
        /// whole-word not/or/and. For "big red or blue" the match is " or" at index 7, so the value
        /// is "big red"; "color" does not match because "or" has no word boundary before it.
        /// </summary>
        private static Regex FindSpecialString = new Regex(@"(\s*(\(|\)))|((\)|^)\s+(not|or|and)\b)|^not\b|(\s*\b(not|or|and)\b)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Null until Reset is called.
        /// </summary>
        public StringStream ss;
		public string Input { get; private set; }

		private static LogicalRegexes logicalRegexes => _logicalRegexes.Value;
		private static YesNoRegexes yesNoRegexes => _yesNoRegexes.Value;
		private static DateTimeRegexes dateTimeRegexes => _dateTimeRegexes.Value;

		/// <summary>
		/// Column type that decides which operators and literal kinds GetNext accepts; Object by
		/// default.
		/// </summary>
		private DbType _typeHint = DbType.Object;

		public Tokenizer(string input, DbType typeHint)
		{
			Input = input;
			_typeHint = typeHint;
		}

		public IEnumerator<Token> GetEnumerator()
		{
			return new TokenEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new TokenEnumerator(this);
		}
		public void Reset()
		{
			ss = new StringStream(Input);
		}

		public bool EOF { get { return ss.Peek == '\0'; } }
		/// <summary>
		/// Reads one token, starting at the current character. Whitespace is skipped unless
		/// skipeWhiteSpace is false. After a token is read the stream moves past it, so every
		/// branch leaves the stream on the token's last character. Returns null when input runs
		/// out. With move false the stream is put back afterwards, so the token is only peeked.
		/// </summary>
		public Token GetNext(bool skipeWhiteSpace = true, bool move = true)
		{
			// Copy of the stream taken only when peeking, so the position can be restored before
			// returning.
			StringStream start = move ? null : new StringStream(ss);
			Token token = null;
			do
			{
				token = null;
				if (!ss.Valid)
				{
					break;
				}
				// Each pass looks at one character; passes that give no token, or a skipped
				// whitespace token, fall through to ss.Move() and try the next character.
				var ch = ss.Current;
				switch (ch)
				{
					case '(':
						token = new Token(TokenType.LParenthesis, ss.Current);
						break;
					case ')':
						token = new Token(TokenType.PParenthesis, ss.Current);
						break;
					case '!':
						// A lone "!" is logical negation; "!=" takes the next character too and
						// becomes NotEqual.
						if (ss.Peek == '=')
						{
							ss.Move(); token = new Token(TokenType.NotEqual, "!=");
						}
						else
						{
							token = new Token(TokenType.Not, "!");
						}
						break;
					case '=':
						// "=" and "==" both give Equal.
						if (ss.Peek == '=')
						{
							ss.Move(); token = new Token(TokenType.Equal, "==");
						}
						else
						{
							token = new Token(TokenType.Equal, ss.Current);
						}
						break;
					case ' ':
						token = new Token(TokenType.WhiteSpace, ' ');
						break;
					case '\t':
						token = new Token(TokenType.WhiteSpace, '\t');
						break;
					// An unmatched opening quote gives null here, so the quote character is passed
					// over and reading continues after it.
					case '"':
						token = ParseQuotedValue();
						break;
					default:
						//Logical operations
						Match m = logicalRegexes.OrRegex.Match(ss.Rest);
						if (m.Success)
						{
							// Moving by length minus one leaves the stream on the keyword's last
							// character; for "or" that is one step, onto "r".
							ss.Move(m.Groups["value"].Length - 1);
							token = new Token(TokenType.Or, m.Groups["value"].Value);
						}
						else if ((m = logicalRegexes.AndRegex.Match(ss.Rest)).Success)
						{
							ss.Move(m.Groups["value"].Length - 1);
							token = new Token(TokenType.And, m.Groups["value"].Value);
						}
						else if ((m = logicalRegexes.NotRegex.Match(ss.Rest)).Success)
						{
							ss.Move(m.Groups["value"].Length - 1);
							token = new Token(TokenType.Not, m.Groups["value"].Value);
						}
						else
						{
							// "<>" is NotEqual under every hint, unlike the single comparison
							// characters below.
							if (ss.Current == '<' && ss.Peek == '>')
							{
								ss.Move(); token = new Token(TokenType.NotEqual, "<>");
							}
							else if (_typeHint == DbType.Int32 || _typeHint == DbType.Double || _typeHint == DbType.DateTime || _typeHint == DbType.Date || _typeHint == DbType.String)
							{
								switch (ss.Current)
								{
									case '<':
										if (ss.Peek == '=')
										{
											ss.Move(); token = new Token(TokenType.LessEqual, "<=");
										}
										else
										{
											token = new Token(TokenType.Less, ss.Current);
										}
										break;
									case '>':
										if (ss.Peek == '=')
										{
											ss.Move(); token = new Token(TokenType.GreaterEqual, ">=");
										}
										else
										{
											token = new Token(TokenType.Greater, ss.Current);
										}
										break;
								}
							}
							// No operator matched, so the characters are read as a literal of the
							// hinted type.
							if (token == null)
							{
								switch (_typeHint)
								{
									// These hints, and any hint without a case here such as
									// Object, give no value token, so their characters are passed
									// over one at a time.
									case DbType.Currency:
									case DbType.Decimal:
									case DbType.Guid:
									case DbType.Int16:
										break;
									case DbType.Int32:
										{
											// Reads up to a space or operator character; "42 or 7"
											// gives "42" as IntValue, while "12ab" fails int
											// parsing and becomes StringValue "12ab".
											string num = GeIntValue();
											if (num == null) break;
											ss.Move(num.Length - 1);
											if (int.TryParse(num.Trim(), out int ival)) { token = new Token(TokenType.IntValue, num); }
											else { token = new Token(TokenType.StringValue, num); }
											break;
										}
									case DbType.Double:
										// Takes the whole remaining input as one value and moves
										// to its end, parsed with the current person's locale, so
										// "1,5" is a float where that culture uses a comma
										// separator; anything unparsable becomes StringValue.
										string str = ss.Rest;
										ss.Move(str.Length - 1);
										if (double.TryParse(str.Trim(), NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out double dval)) { token = new Token(TokenType.FloatValue, str); }
										else { token = new Token(TokenType.StringValue, str); }
										break;
									case DbType.Boolean:
										// The digits 0 and 1 alone stand for no and yes.
										if (ss.Current == '0')
										{
											token = new Token(TokenType.No, ss.Current);
											break;
										}
										if (ss.Current == '1')
										{
											token = new Token(TokenType.Yes, ss.Current);
											break;
										}
										// These yes/no patterns match against the rest of the
										// input, starting at the current position.
										if ((m = Regex.Match(ss.Rest, @"^(?<value>" + Localization.Yes + @")(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase)).Success)
										{
											ss.Move(m.Groups["value"].Length - 1);
											token = new Token(TokenType.Yes, m.Groups["value"].Value);
											break;
										}
										if ((m = Regex.Match(ss.Rest, @"^(?<value>" + Localization.No + @")(?<after>[ <>=!\)\(]|$)", RegexOptions.IgnoreCase)).Success)
										{
											ss.Move(m.Groups["value"].Length - 1);
											token = new Token(TokenType.No, m.Groups["value"].Value);
											break;
										}
										if ((m = yesNoRegexes.YesRegex.Match(ss.Rest)).Success)
										{
											ss.Move(m.Groups["value"].Length - 1);
											token = new Token(TokenType.Yes, m.Groups["value"].Value);
											break;
										}
										if ((m = yesNoRegexes.NoRegex.Match(ss.Rest)).Success)
										{
											ss.Move(m.Groups["value"].Length - 1);
											token = new Token(TokenType.No, m.Groups["value"].Value);
											break;
										}
										// Nothing matched, so the loop skips this character.
										token = null;
										break;
									case DbType.Date:
									case DbType.DateTime:
										// "@now" works under either date hint and may carry a
										// day-style increment that is stored on the token.
										if ((m = dateTimeRegexes.NowRegex.Match(ss.Rest)).Success)
										{
											ss.Move(m.Groups["value"].Length - 1);
											token = new Token(TokenType.Now, m.Groups["value"].Value);
											int inc = 0;
											if (!string.IsNullOrEmpty(m.Groups["increment"].Value))
											{
												// The stream first stops on "w" of "@now", then
												// moves the increment's full length; for "@now + 3"
												// it moves 4 more onto "3", and removing spaces
												// gives "+3", so Increment is 3.
												ss.Move(m.Groups["increment"].Length);
												//only hyphen is allowed as a number separator, but sometimes minus is pasted
												int.TryParse(m.Groups["increment"].Value.Replace(" ", "").Replace("–", "-"), out inc);
												token.Increment = inc;
											}
											break;
										}
										// ForceType is true when the hint is Object or the given
										// type.
										if (ForceType(DbType.DateTime) || ForceType(DbType.Date))
										{
											if ((m = dateTimeRegexes.TodayRegex.Match(ss.Rest)).Success)
											{
												ss.Move(m.Groups["value"].Length - 1);
												token = new Token(TokenType.Today, m.Groups["value"].Value);
												int inc = 0;
												if (!string.IsNullOrEmpty(m.Groups["increment"].Value))
												{
													ss.Move(m.Groups["increment"].Length);
													//only hyphen is allowed as a number separator, but sometimes minus is pasted
													int.TryParse(m.Groups["increment"].Value.Replace(" ", "").Replace("–", "-"), out inc);
													token.Increment = inc;
												}
												break;
											}
										}
										// The text up to the next parenthesis or logical keyword
										// is tried as a date expression; a failed parse still
										// yields a StringValue token rather than an error.
										var str1 = UntilSpecialString(ss.Rest);
										ss.Move(str1.Length - 1);
										DateTimeValueExpression expr = null;
										if (DateTimeValueExpression.TryParse(str1, out expr))
										{
											// A date expression whose output type is string is
											// passed on as a plain string value.
											if (expr.OutputType == DbType.String)
											{
												token = new Token(TokenType.StringValue, str1);
											}
											else
											{
												token = new Token(TokenType.DateTime, str1);
											}
										}
										else
										{
											token = new Token(TokenType.StringValue, str1);
										}
										break;
									case DbType.String:
										// "abc def) or x" yields StringValue "abc def".
										string str2 = UntilSpecialString(ss.Rest);
										ss.Move(str2.Length - 1);
										token = new Token(TokenType.StringValue, str2);
										break;
								}
							}
						}
						break;
				}
				// Stops on the first real token; with skipeWhiteSpace true, whitespace tokens keep
				// the loop running.
				if (token != null && (!skipeWhiteSpace || token.Type != TokenType.WhiteSpace))
				{
					break;
				}
			} while (ss.Move());
			// Steps past the token's last character so the next call starts on the following one.
			ss.Move();
			if (!move)
				ss = start;
			return token;
		}

		private bool ForceType(DbType parsed)
		{
			return _typeHint == DbType.Object || _typeHint == parsed;
		}

		private string GeIntValue()
		{
			// Stops at parentheses, comparison characters, a space or a dollar sign; the dollar
			// sign is literal inside the character class.
			Regex reg = new Regex(@"^[^\(\)<>=! $]+");
			Match m = reg.Match(ss.Rest);
			if (m.Success)
			{
				return m.Value;
			}
			return null;
		}

		/// <summary>
		/// Returns the input up to the first FindSpecialString match, or all of it when none is
		/// found.
		/// </summary>
		private string UntilSpecialString(string input)
		{
			Match m = FindSpecialString.Match(input);
			if (m.Success)
			{
				return input.Substring(0, m.Index);
			}
			return input;
		}

		private Token ParseUnquotedString(StringStream lss)
		{
			// StringRegex stops at parentheses and comparison characters; UntilSpecialString then
			// also cuts at a logical keyword.
			var m = StringRegex.Match(lss.Rest);
			if (m.Success)
			{
				var str = UntilSpecialString(m.Value);
				lss.Move(str.Length - 1);
				return new Token(TokenType.StringValue, str);
			}
			return null;
		}

		private Token ParseIntValue(StringStream lss)
		{
			var m = NumberRegex.Match(lss.Rest);
			if (m.Success)
			{
				lss.Move(m.Groups["value"].Length - 1);
				return new Token(TokenType.IntValue, m.Groups["value"].Value);
			}
			return null;
		}

		private Token ParseFloatValue(StringStream lss)
		{
			// Float is tried first because NumberRegex would also accept the "12" of "12.5".
			var m = FloatRegex.Match(lss.Rest);
			if (m.Success)
			{
				lss.Move(m.Groups["value"].Length - 1);
				return new Token(TokenType.FloatValue, m.Groups["value"].Value);
			}
			// A plain integer is still returned as a FloatValue token.
			m = NumberRegex.Match(ss.Rest);
			if (m.Success)
			{
				ss.Move(m.Groups["value"].Length - 1);
				return new Token(TokenType.FloatValue, m.Groups["value"].Value);
			}
			return null;
		}

		private Token ParseValue()
		{
			// Float before integer before string: for "12.5" the integer pattern alone would match
			// "12", leaving ".5" as a separate string.
			var m = FloatRegex.Match(ss.Rest);
			if (m.Success)
			{
				ss.Move(m.Groups["value"].Length - 1);
				return new Token(TokenType.FloatValue, m.Groups["value"].Value);
			}

			m = NumberRegex.Match(ss.Rest);
			if (m.Success)
			{
				ss.Move(m.Groups["value"].Length - 1);
				return new Token(TokenType.IntValue, m.Groups["value"].Value);
			}

			m = StringRegex.Match(ss.Rest);
			if (m.Success)
			{
				var str = UntilSpecialString(m.Value);
				ss.Move(str.Length - 1);
				return new Token(TokenType.StringValue, str);
			}
			return null;
		}

		private Token ParseQuotedValue()
		{
			var m = QuotedStringRegex.Match(ss.Rest);
			if (m.Success)
			{
				// Leaves the stream on the closing quote; for "abc" with quotes the match length
				// is 5, so it moves 4.
				ss.Move(m.Length - 1);

				// An empty pair of quotes means a null value; otherwise the token text keeps its
				// quotes and backslashes.
				if (m.Groups["value"].Length == 0)
				{
					return new Token(TokenType.NullValue, m.Value);
				}

				return new Token(TokenType.ExactValue, m.Value);
			}

			return null;
		}
	}

	/// <summary>
	/// Enumerator that pulls tokens straight from its Tokenizer, so it has no position of its own
	/// and Reset just resets the tokenizer's stream.
	/// </summary>
	public class TokenEnumerator : IEnumerator<Token>
	{
		private Tokenizer _parser;
		private Token _current;
		public TokenEnumerator(Tokenizer p)
		{
			_parser = p;
		}

		public Token Current { get { return _current; } }

		public void Dispose()
		{

		}

		object IEnumerator.Current { get { return _current; } }

		/// <summary>
		/// On the end of input, Current keeps the last token read.
		/// </summary>
		public bool MoveNext()
		{
			var next = _parser.GetNext();
			if (next != null)
			{
				_current = next;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			_parser.Reset();
		}
	}

	/// <summary>
	/// Base node of a parsed filter. Render returns a SQL fragment for Column and adds any values
	/// it needs to the given parameters; OutputType tells parents what kind of value the fragment
	/// yields.
	/// </summary>
	public abstract class WhereExpression
	{
		public DbType OutputType { get; protected set; }

		protected ColumnDefinition Column { get; private set; }

		public abstract string Render(Dapper.DynamicParameters parameters);

		public WhereExpression(ColumnDefinition column)
		{
			Column = column;
		}
	}

	/// <summary>
	/// Wraps another node in parentheses and takes on its output type.
	/// </summary>
	public class CompositeExpression : WhereExpression
	{
		private WhereExpression _innerExpr;
		public CompositeExpression(ColumnDefinition column, WhereExpression innerExpression) : base(column)
		{
			_innerExpr = innerExpression;
			OutputType = innerExpression.OutputType;
		}

		public override string Render(Dapper.DynamicParameters parameters)
		{
			return " (" + _innerExpr.Render(parameters) + ")";
		}
	}

	public class NotExpression : WhereExpression
	{
		private WhereExpression _inner;
		public NotExpression(ColumnDefinition column, WhereExpression innerExpression) : base(column)
		{
			_inner = innerExpression;
			this.OutputType = DbType.Boolean;
			// Only a boolean node may be negated; anything else throws when the node is built,
			// before any rendering.
			if (_inner.OutputType != DbType.Boolean) { throw new FilterFormatException(); }
		}
		public override string Render(Dapper.DynamicParameters parameters)
		{
			if (_inner is LikeExpression)
			{
				//if there is a LIKE and value IS NULL, the result will be NULL and the 'NO' (NOT NULL) will be a true
				return string.Format(" (NOT {0} OR {1} IS NULL)", _inner.Render(parameters), Column.EscapedDisplayDbColumn);
			}
			return " NOT " + _inner.Render(parameters);
		}
	}

	/// <summary>
	/// Compares the column with one value using a comparison token; the value is bound as parameter
	/// ParamName_index.
	/// </summary>
	public class OperatorExpression : WhereExpression
	{
		private object _value;
		private Token _operator;
		private DbType _type;
		private int _index;
		public OperatorExpression(ColumnDefinition column, Token oper, object value, int index, DbType type) : base(column)
		{
			_operator = oper;
			_value = value;
			// DateTime values are rejected with InvalidOperationException.
			if (_value is DateTime)
			{
				throw new InvalidOperationException();
			}
			_type = type;
			this.OutputType = DbType.Boolean;
			_index = index;
		}

		public override string Render(Dapper.DynamicParameters parameters)
		{
			string rendered = "";
			// Tolerance used for Double and Decimal equality, from the column's precision: 2 gives
			// "0.01", 3 gives "0.001", 0 gives "1", and a null or negative precision keeps "0.1".
			string err = "0.1";
			if (Column.Precision != null && Column.Precision >= 0)
			{
				err = Column.Precision != 0 ? "0." + new string('0', (int)Column.Precision - 1) + "1" : "1";
			}

			rendered = Column.EscapedDisplayDbColumn;
			if (_type == DbType.DateTime)
			{
				//compare dates without seconds, miliseconds
				rendered = "dbo.[fDateHoursMinutes](" + rendered + ")";
			}

			// With ParamName "Price" and index 2 this is "@Price_2"; two operators on one column
			// need different indexes or they share one name.
			var paramName = Column.ParamName + "_" + _index;
			var paramNameInStatement = "@" + paramName;
			if (_type == DbType.DateTime)
			{
				//compare dates without seconds, miliseconds
				paramNameInStatement = "dbo.[fDateHoursMinutes](" + paramNameInStatement + ")";
			}
			else if (_type == DbType.String)
			{
				//make comapring case insensitive
				paramNameInStatement += " COLLATE Latin1_General_CI_AI";
			}

			// Each branch adds its parameter just before returning the fragment that refers to it.
			switch (_operator.Type)
			{
				case TokenType.Less:
					parameters.Add(paramName, _value, _type);
					return rendered + " < " + paramNameInStatement;
				case TokenType.LessEqual:
					parameters.Add(paramName, _value, _type);
					return rendered + " <= " + paramNameInStatement;
				case TokenType.Greater:
					parameters.Add(paramName, _value, _type);
					return rendered + " > " + paramNameInStatement;
				case TokenType.GreaterEqual:
					parameters.Add(paramName, _value, _type);
					return rendered + " >= " + paramNameInStatement;
				case TokenType.Equal:
					// For strings a null value matches both NULL and empty-string rows; other
					// types match NULL only.
					if (_value == null)
					{
						if (_type == DbType.String)
						{
							var paramNull = Column.ParamName + "_" + _index;
							parameters.Add(paramNull, "", DbType.String);
							return $"({Column.EscapedDisplayDbColumn} IS NULL OR {Column.EscapedDisplayDbColumn}=@{paramNull})";
						}
						return Column.EscapedDisplayDbColumn + " IS NULL";
					}
					// A LogicalExpression value renders itself in place of the comparison.
					if (_value is LogicalExpression)
					{
						return ((LogicalExpression)_value).Render(parameters);
					}
					// Approximate match: with precision 2 and value 3.14 this keeps rows strictly
					// between 3.13 and 3.15.
					if (_type == DbType.Double || _type == DbType.Decimal)
					{
						parameters.Add(paramName, _value, _type);
						return $"ABS({rendered} - {paramNameInStatement}) < {err}";
					}
					parameters.Add(paramName, _value, _type);
					return rendered + " = " + paramNameInStatement;
				case TokenType.NotEqual:
					if (_value == null)
					{
						if (_type == DbType.String)
						{
							var paramNull = Column.ParamName + "_" + _index;
							parameters.Add(paramNull, "", DbType.String);
							return $"NOT ({Column.EscapedDisplayDbColumn} IS NULL OR {Column.EscapedDisplayDbColumn}=@{paramNull})";
						}
						return $"NOT {Column.EscapedDisplayDbColumn} IS NULL";
					}
					if (_value is LogicalExpression)
					{
						return "NOT(" + ((LogicalExpression)_value).Render(parameters) + ")";
					}
					if (_type == DbType.Double || _type == DbType.Decimal)
					{
						parameters.Add(paramName, _value, _type);
						return $"NOT ABS({rendered} - {paramNameInStatement}) < {err}";
					}
					parameters.Add(paramName, _value, _type);
					// In SQL, NOT binds more loosely than "=", so this negates the whole
					// comparison.
					return "NOT " + rendered + " = " + paramNameInStatement;
				// Any token other than the six comparisons is rejected.
				default:
					throw new FilterFormatException();
			}
		}
	}

	/// <summary>
	/// Compares a date column with a DateTimeValueExpression that gives a lower and an upper bound.
	/// Equality and inequality use a single value or an inclusive BETWEEN; the other operators pick
	/// the bound that makes the whole span count. For a span from L to U, "&gt;" is after U,
	/// "&gt;=" is from L, "&lt;" is before L and "&lt;=" is up to U. Parameters are named
	/// ParamName_index, with _Lower and _Upper suffixes for BETWEEN.
	/// </summary>
	public class OperatorDateTimeExpression : WhereExpression
	{
		private DateTimeValueExpression _expr;
		private Token _operator;
		private int _index;
		public OperatorDateTimeExpression(ColumnDefinition column, Token oper, DateTimeValueExpression expr, int index) : base(column)
		{
			_expr = expr;
			OutputType = DbType.Boolean;
			_operator = oper;
			_index = index;
		}

		public override string Render(Dapper.DynamicParameters parameters)
		{
			var tokenType = _operator.Type;
			switch (tokenType)
			{
				case TokenType.Equal:
					// Equal bounds are one instant, so a plain equality is enough.
					if (_expr.LowerBound == _expr.UpperBound)
					{
						var paramName = Column.ParamName + "_" + _index;
						parameters.Add(paramName, _expr.LowerBound, DbType.DateTime);
						var paramNameInStatement = "@" + paramName;
						var rendered = Column.EscapedDisplayDbColumn;
						return rendered + " =" + paramNameInStatement;
					}
					else
					{
						var paramNameLower = Column.ParamName + "_" + _index + "_Lower";
						var paramNameUpper = Column.ParamName + "_" + _index + "_Upper";
						var rendered = Column.EscapedDisplayDbColumn;
						parameters.Add(paramNameLower, _expr.LowerBound, DbType.DateTime);
						parameters.Add(paramNameUpper, _expr.UpperBound, DbType.DateTime);
						return rendered + " BETWEEN @" + paramNameLower + " AND @" + paramNameUpper;
					}
				case TokenType.Greater:
					{
						var paramName = Column.ParamName + "_" + _index;
						parameters.Add(paramName, _expr.UpperBound, DbType.DateTime);
						var paramNameInStatement = "@" + paramName;
						var rendered = Column.EscapedDisplayDbColumn;
						return rendered + ">" + paramNameInStatement;
					}
				case TokenType.GreaterEqual:
					{
						var paramName = Column.ParamName + "_" + _index;
						parameters.Add(paramName, _expr.LowerBound, DbType.DateTime);
						var paramNameInStatement = "@" + paramName;
						var rendered = Column.EscapedDisplayDbColumn;
						return rendered + ">=" + paramNameInStatement;
					}
				case TokenType.Less:
					{
						var paramName = Column.ParamName + "_" + _index;
						parameters.Add(paramName, _expr.LowerBound, DbType.DateTime);
						var paramNameInStatement = "@" + paramName;
						var rendered = Column.EscapedDisplayDbColumn;
						return rendered + "<" + paramNameInStatement;
					}
				case TokenType.LessEqual:
					{
						var paramName = Column.ParamName + "_" + _index;
						parameters.Add(paramName, _expr.UpperBound, DbType.DateTime);
						var paramNameInStatement = "@" + paramName;
						var rendered = Column.EscapedDisplayDbColumn;
						return rendered + "<=" + paramNameInStatement;
					}
				// Inequality negates the same forms as Equal, in parentheses.
				case TokenType.NotEqual:
					if (_expr.LowerBound == _expr.UpperBound)
					{
						var paramName = Column.ParamName + "_" + _index;
						parameters.Add(paramName, _expr.LowerBound, DbType.DateTime);
						var paramNameInStatement = "@" + paramName;
						var rendered = Column.EscapedDisplayDbColumn;
						return "NOT (" + rendered + " =" + paramNameInStatement + ")";
					}
					else
					{
						var paramNameLower = Column.ParamName + "_" + _index + "_Lower";
						var paramNameUpper = Column.ParamName + "_" + _index + "_Upper";
						var rendered = Column.EscapedDisplayDbColumn;
						parameters.Add(paramNameLower, _expr.LowerBound, DbType.DateTime);
						parameters.Add(paramNameUpper, _expr.UpperBound, DbType.DateTime);
						return "NOT (" + rendered + " BETWEEN @" + paramNameLower + " AND @" + paramNameUpper + ")";
					}
				// Other token types are not valid date comparisons.
				default:
					throw new FilterFormatException();
			}
		}
	}
}
