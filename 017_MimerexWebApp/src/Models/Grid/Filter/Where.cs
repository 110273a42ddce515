/*
 * Builds SQL WHERE fragments for grid filters, adding parameter values to a Dapper
 * DynamicParameters while rendering. LogicalExpression joins two rendered sides with OR or AND,
 * and NotLikeExpression negates a LikeExpression while still admitting NULL columns.
 * LikeExpression turns a column and a text into an IS NULL, equality or LIKE test. For date
 * columns a wildcard date text is parsed by DateTimeValueExpression and compared with the column
 * converted to local-time text. Parameter names combine the column's ParamName with an index, so
 * expressions sharing one parameter set need distinct indexes per column.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository;
using Dapper;
using System;
using System.Data;

namespace Mimerex.WebApp.Models.Grid.Filter
{
    public class LogicalExpression : WhereExpression
    {
        private WhereExpression _side1;
        private WhereExpression _side2;
        private Token _operator;

        /// <summary>
        /// Rejects a missing side, or an operator other than Or or And, with FilterFormatException.
        /// The type test throws only when neither side is Boolean, so one Boolean side is enough.
        /// </summary>
        public LogicalExpression(ColumnDefinition column, WhereExpression side1, WhereExpression side2, Token oper)
            : base(column)
        {
            _side1 = side1;
            _side2 = side2;
            _operator = oper;

            if (side1 == null || side2 == null)
                throw new FilterFormatException();

            if (_side1.OutputType != DbType.Boolean && _side2.OutputType != DbType.Boolean)
                throw new FilterFormatException();

            if (_operator.Type != TokenType.Or && _operator.Type != TokenType.And)
                throw new FilterFormatException();

            OutputType = DbType.Boolean;
        }


        /// <summary>
        /// The sides are joined without added parentheses, so grouping depends on what each side
        /// renders; LikeExpression and NotLikeExpression both wrap their own output in parentheses.
        /// </summary>
        public override string Render(DynamicParameters parameters)
        {
            return _side1.Render(parameters) + " " +
                (_operator.Type == TokenType.Or ? "OR" : "AND") + " " +
                _side2.Render(parameters);
        }
    }

    public class NotLikeExpression : WhereExpression
    {
        private LikeExpression _likeExpression;

        public NotLikeExpression(ColumnDefinition column, string value, bool isExactMatch, bool appendPercent, int index, DbType? realType = null)
            : base(column)
        {
            // The wrapped expression gets the same index, so its parameter name is the one this
            // expression's SQL refers to.
            _likeExpression = new LikeExpression(column, value, isExactMatch, appendPercent, index, realType);

            OutputType = DbType.Boolean;
        }

        public override string Render(DynamicParameters parameters)
        {
            // NOT over a comparison with a NULL column stays unknown and would drop that row; the
            // OR ... IS NULL brings such rows back.
            return $" (NOT {_likeExpression.Render(parameters)} OR {this.Column.EscapedDisplayDbColumn} IS NULL)";
        }
    }

    public class LikeExpression : WhereExpression
    {
        private string _value;
        private DbType _type;
        private bool _append;
        private bool _isExactMatch = false;
        private int _index;

        public LikeExpression(ColumnDefinition column, string value, bool isExactMatch, bool appendPercent, int index, DbType? realType = null)
            : base(column)
        {
            // Replaces the two-character sequence backslash-quote with a plain quote; null and
            // empty values are kept as given and later render as an IS NULL or empty-string test.
            _value = string.IsNullOrEmpty(value) ? value : value.Replace("\\\"", "\"");
            if (realType != null)
                _type = realType.Value;
            else
                _type = DbType.String;

            OutputType = DbType.Boolean;
            _append = appendPercent;
            _isExactMatch = isExactMatch;
            _index = index;
        }

        public override string Render(DynamicParameters parameters)
        {
            // E.g. a column ParamName of X with index 2 gives the parameter X_2.
            string paramName = Column.ParamName + "_" + _index.ToString();

            DateTimeValueExpression valExp;
            // On a date column, a text that parses as a wildcard date is rewritten to
            // day.month.year form and escaped, so "1*.3.2024" is sent as "1%.03.2024".
            if (_type == DbType.DateTime && DateTimeValueExpression.TryParse(_value, out valExp) && valExp.OutputType == DbType.String)
            {
                parameters.Add(paramName, Escape(valExp.LikeExpression), dbType: DbType.String);
            }
            else if (_isExactMatch)
            {
                parameters.Add(paramName, _value, dbType: DbType.String);
            }
            else
            {
                string escapedValue = _value == null ? null : Escape(_value);
                parameters.Add(paramName, escapedValue, dbType: DbType.String);
                // When escaping changed nothing, no surrounding % is wanted and the optimize
                // setting is on, the LIKE becomes an equality test. This sets _isExactMatch on the
                // object, so any later Render of it takes the exact branch.
                if (!_append && escapedValue == _value && DbProperty.WebApp_TicketsGrid_Optimize)
                    _isExactMatch = true;
            }

            string column = Column.EscapedDisplayDbColumn;
            switch (_type)
            {
                case DbType.Int32:
                    column = "CAST(" + column + " as nvarchar(MAX))";
                    break;
                case DbType.Double:
                    column = "CAST(" + column + " as nvarchar(MAX))";
                    break;
                case DbType.DateTime:
                    // The column is shifted to local time by dbo.fnLocalTime with the person's
                    // time zone, passed as a second parameter. Style 104 then formats it as
                    // dd.mm.yyyy, the same day-first order that LikeExpression builds.
                    column = $"CONVERT(nvarchar(MAX), dbo.fnLocalTime({column},@{paramName}_tzuid), 104) ";
                    parameters.Add($"{paramName}_tzuid", PersonPrincipal.CurrentPerson.TimeZoneWithFallback, dbType: DbType.String);
                    break;
                case DbType.Boolean:
                    column = "CAST(" + column + " as nvarchar(MAX))";
                    break;
                case DbType.String:
                default:
                    break;
            }

            if (string.IsNullOrEmpty(_value))
                return $"({column} IS NULL OR ({column} = ''))";

            // Without the optimize setting the equality uses a binary collation, which makes it
            // case- and accent-sensitive.
            if (_isExactMatch)
                return $"({column} = @{paramName}" + (!DbProperty.WebApp_TicketsGrid_Optimize ? " COLLATE Latin1_General_BIN2" : "") + ")";

            // Unless OptimizeGrids is set, the LIKE is forced case- and accent-insensitive.
            var collation = DbProperty.OptimizeGrids ? "" : " COLLATE Latin1_General_CI_AI";

            // With appendPercent the parameter is wrapped in % on both sides, giving a
            // contains-match.
            string val = _append ? "'%' + @" + paramName + " + '%'" : $"@{paramName}";
            return $"({column} LIKE {val} ESCAPE '\\'{collation})";
        }

        /// <summary>
        /// Backslash is doubled first so the escapes added after it are not doubled again. '*'
        /// becomes % only after literal % is escaped, so the new wildcard stays live. E.g. "50%_a*"
        /// becomes "50\%\_a%".
        /// </summary>
        private static string Escape(string value)
        {
            string escapedValue = value
                .Replace(@"\", @"\\")
                .Replace(@"%", @"\%")
                .Replace('*', '%')
                .Replace(@"[", @"\[")
                .Replace(@"_", @"\_");
            return escapedValue;
        }
    }
}
