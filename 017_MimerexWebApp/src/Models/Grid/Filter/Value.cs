/*
 * Defines filter operands that carry a value for a column: a generic typed value whose DbType
 * follows its type argument, and a date-time value parsed from user text. The date parser tries a
 * dotted day.month.year form, then a slash form ordered by the current culture's short date
 * pattern, then a year-month form, and records how precise the text was. A fully numeric date
 * yields start and end instants converted from the current person's local time to UTC. A wildcard
 * part instead makes the value a text pattern read through LikeExpression. Neither class renders
 * SQL itself; LikeExpression in the filter code reads their properties.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Models.Grid.Filter
{
    /// <summary>
    /// Base for operands that carry a value rather than a condition; Exact is fixed at construction
    /// and defaults to true.
    /// </summary>
    public abstract class ValueExpression : WhereExpression
    {
        public abstract object Value { get; }
        public bool Exact { get; private set; }

        public ValueExpression(ColumnDefinition column, bool exact = true)
            : base(column)
        {
            Exact = exact;
        }
    }


    public class DateTimeValueExpression : ValueExpression
    {
        private enum DateType
        {
            Eu,
            Us,
            ISO
        }

        /// <summary>
        /// Ordered from coarsest to finest so Parse can raise the precision with Math.Max on the
        /// integer values; Like, the lowest, marks a wildcard pattern rather than a date.
        /// </summary>
        private enum Precision
        {
            Like = 1,
            Years = 2,
            Months = 3,
            Days = 4,
            Hours = 5,
            Minutes = 6,
            Seconds = 7
        }

        /// <summary>
        /// Builds a whole-day value for the current person's local date shifted by incrementDays;
        /// e.g. -1 gives yesterday, whose bounds run from 00:00:00 to 23:59:59.999 local time
        /// before conversion to UTC.
        /// </summary>
        public static DateTimeValueExpression Today(ColumnDefinition column, int incrementDays)
        {
            var day = PersonPrincipal.CurrentPerson.GetLocalDateTime().Date;
            return new DateTimeValueExpression(column, day.AddDays(incrementDays), Precision.Days);
        }

        /// <summary>
        /// Uses Seconds precision, so UpperBound covers only the 999 milliseconds after the shifted
        /// local time.
        /// </summary>
        public static DateTimeValueExpression Now(ColumnDefinition column, int incrementHours)
        {
            return new DateTimeValueExpression(column, PersonPrincipal.CurrentPerson.GetLocalDateTime().AddHours(incrementHours), Precision.Seconds);
        }

        /// <summary>
        /// Turns any exception thrown while parsing into false with a null result; a successful
        /// result carries a null column.
        /// </summary>
        public static bool TryParse(string value, out DateTimeValueExpression outValue)
        {
            try
            {
                outValue = new DateTimeValueExpression(null, value);
            }
            catch (Exception)
            {
                outValue = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// -1 marks a part that was not supplied. For non-pattern values, Parse sets time parts
        /// still at -1 to 0. LikeExpression tests each part for &gt; 0 to choose between the number
        /// and its wildcard text.
        /// </summary>
        private int _year = -1;
        private int _month = -1;
        private int _day = -1;
        private int _hour = -1;
        private int _minute = -1;
        private int _second = -1;
        private Precision _precision = Precision.Seconds;

        /// <summary>
        /// Copies the parts of value down to the requested precision and zeroes the rest, with
        /// Months also forcing the day to 1; Years and Like are not handled and throw
        /// ArgumentException.
        /// </summary>
        private DateTimeValueExpression(ColumnDefinition column, DateTime value, Precision precision)
            : base(column)
        {
            switch (precision)
            {
                case Precision.Days:
                    _year = value.Year;
                    _month = value.Month;
                    _day = value.Day;
                    _hour = 0;
                    _minute = 0;
                    _second = 0;
                    _precision = Precision.Days;
                    break;
                case Precision.Hours:
                    _year = value.Year;
                    _month = value.Month;
                    _day = value.Day;
                    _hour = value.Hour;
                    _minute = 0;
                    _second = 0;
                    _precision = Precision.Hours;
                    break;
                case Precision.Minutes:
                    _year = value.Year;
                    _month = value.Month;
                    _day = value.Day;
                    _hour = value.Hour;
                    _minute = value.Minute;
                    _second = 0;
                    _precision = Precision.Minutes;
                    break;
                case Precision.Seconds:
                    _year = value.Year;
                    _month = value.Month;
                    _day = value.Day;
                    _hour = value.Hour;
                    _minute = value.Minute;
                    _second = value.Second;
                    _precision = Precision.Seconds;
                    break;
                case Precision.Months:
                    _year = value.Year;
                    _month = value.Month;
                    _day = 1;
                    _hour = 0;
                    _minute = 0;
                    _second = 0;
                    _precision = Precision.Months;
                    break;
                default:
                    throw new ArgumentException("precision");

            }

            OutputType = DbType.DateTime;
        }


        /// <summary>
        /// Matches day.month.year, allowing spaces after each dot and an optional
        /// hour[:minute[:second]] after at least one space. Each part is captured by a Number group
        /// of bounded digits or, failing that, a Like group of digits and '*' of any length.
        /// </summary>
        static Regex rxEuDate = new Regex(@"^(?:(?<dayNumber>[0-9]{1,2})|(?<dayLike>[0-9\*]+))\.(?: )*(?:(?<monthNumber>[0-9]{1,2})|(?<monthLike>[0-9\*]+))\.(?: )*(?:(?<yearNumber>[0-9]{2,4})|(?<yearLike>[0-9\*]+))(?<timePart>(?: )+(?:(?<hourNumber>[0-9]{1,2})|(?<hourLike>[0-9\*]+))(?::(?:(?<minNumber>[0-9]{1,2})|(?<minLike>[0-9\*]+))(?::(?:(?<secNumber>[0-9]{1,2})|(?<secLike>[0-9\*]+)))?)?)?$");
        /// <summary>
        /// Like the other patterns, this one and the next end with a '$' anchor, so trailing text
        /// after a match is rejected.
        /// </summary>
        static Regex rxUkDate = new Regex(@"^(?:(?<dayNumber>[0-9]{1,2})|(?<dayLike>[0-9\*]+))/(?: )*(?:(?<monthNumber>[0-9]{1,2})|(?<monthLike>[0-9\*]+))/(?: )*(?:(?<yearNumber>[0-9]{2,4})|(?<yearLike>[0-9\*]+))(?<timePart>(?: )+(?:(?<hourNumber>[0-9]{1,2})|(?<hourLike>[0-9\*]+))(?::(?:(?<minNumber>[0-9]{1,2})|(?<minLike>[0-9\*]+))(?::(?:(?<secNumber>[0-9]{1,2})|(?<secLike>[0-9\*]+)))?)?)?$");
        static Regex rxUsDate = new Regex(@"^(?:(?<monthNumber>[0-9]{1,2})|(?<monthLike>[0-9\*]+))/(?: )*(?:(?<dayNumber>[0-9]{1,2})|(?<dayLike>[0-9\*]+))/(?: )*(?:(?<yearNumber>[0-9]{2,4})|(?<yearLike>[0-9\*]+))(?<timePart>(?: )+(?:(?<hourNumber>[0-9]{1,2})|(?<hourLike>[0-9\*]+))(?::(?:(?<minNumber>[0-9]{1,2})|(?<minLike>[0-9\*]+))(?::(?:(?<secNumber>[0-9]{1,2})|(?<secLike>[0-9\*]+)))?)?)?$");
        /// <summary>
        /// Year first, then month, with the day optional; a missing day is what lets Parse build a
        /// year-month value from this form.
        /// </summary>
        static Regex rxIsoDate = new Regex(@"^(?:(?<yearNumber>[0-9]{2,4})|(?<yearLike>[0-9\*]+))-(?: )*(?:(?<monthNumber>[0-9]{1,2})|(?<monthLike>[0-9\*]+))(?:-(?: )*(?:(?<dayNumber>[0-9]{1,2})|(?<dayLike>[0-9\*]+)))?(?<timePart>(?: )+(?:(?<hourNumber>[0-9]{1,2})|(?<hourLike>[0-9\*]+))(?::(?:(?<minNumber>[0-9]{1,2})|(?<minLike>[0-9\*]+))(?::(?:(?<secNumber>[0-9]{1,2})|(?<secLike>[0-9\*]+)))?)?)?$");

        /// <summary>
        /// Parsing happens during construction, so invalid text surfaces as a FormatException from
        /// the constructor, which TryParse depends on.
        /// </summary>
        public DateTimeValueExpression(ColumnDefinition column, string value)
            : base(column)
        {
            Parse(value);
        }

        /// <summary>
        /// Starts at Years and raises _precision to the finest part given in plain digits. A part
        /// captured by a Like group sets it to Like for good, because every later step checks for
        /// Like before raising it. Examples: "*.*.2024" stays Years with month and day forced to 1,
        /// "*.3.2024" gives Months, "15.3.2024 10:30" gives Minutes, and "1*.3.2024" gives Like.
        /// </summary>
        private void Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new FormatException("value");

            Match m;

            string v = value.Trim();
            m = rxEuDate.Match(v);
            if (!m.Success)
            {
                // The dotted form is tried whatever the culture; only the slash order is chosen
                // here. A pattern such as d.M.yyyy puts 'd' first and selects day/month/year.
                // M/d/yyyy selects month/day/year. A pattern without 'd' gives -1 and so also
                // selects day-first.
                var fmt = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                var dpos = fmt.IndexOf('d');
                var mpos = fmt.IndexOf('M');
                if (dpos < mpos)
                    m = rxUkDate.Match(v);
                else
                    m = rxUsDate.Match(v);
            }
            // The year-month form is the last resort, so text matching an earlier pattern never
            // reaches it.
            if (!m.Success)
            {
                m = rxIsoDate.Match(v);
            }

            if (!m.Success)
                throw new FormatException("value");


            OutputType = DbType.DateTime;
            _precision = Precision.Years;

            if (m.Groups["yearNumber"].Success)
            {
                _year = Int32.Parse(m.Groups["yearNumber"].Value);
                // A two-digit year is widened to four digits by the current culture calendar's
                // two-digit-year window.
                if (m.Groups["yearNumber"].Value.Length == 2)
                    _year = CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(_year);
                _precision = (Precision)Math.Max((int)Precision.Years, (int)_precision);
            }
            else
            {
                _yearLike = m.Groups["yearLike"].Value;
                _precision = Precision.Like;
            }


            // True when the day is absent, which only the year-month form allows, or is a lone
            // '*'. A lone '*' month is then set to 1, and the missing or '*' day to 1, instead of
            // making the value a pattern.
            bool dayMissing = !m.Groups["dayNumber"].Success && (!m.Groups["dayLike"].Success || m.Groups["dayLike"].Value == "*");

            if (m.Groups["monthNumber"].Success)
            {
                _month = Int32.Parse(m.Groups["monthNumber"].Value);
                if (_precision != Precision.Like)
                    _precision = (Precision)Math.Max((int)Precision.Months, (int)_precision);
            }
            else if (_precision != Precision.Like && m.Groups["monthLike"].Value == "*" && dayMissing)
                _month = 1;
            else
            {
                _monthLike = m.Groups["monthLike"].Value;
                _precision = Precision.Like;
            }

            // With "*.3.2024" the day is '*' and the month is numeric, so the day becomes 1 and
            // the precision stays Months.
            if (m.Groups["dayNumber"].Success)
            {
                _day = Int32.Parse(m.Groups["dayNumber"].Value);
                if (_precision != Precision.Like)
                    _precision = (Precision)Math.Max((int)Precision.Days, (int)_precision);
            }
            else if (_precision != Precision.Like && dayMissing)
                _day = 1;
            else
            {
                _dayLike = m.Groups["dayLike"].Value;
                _precision = Precision.Like;

            }



            // A time may follow only a date given to the day in plain digits. For example,
            // "2024-03 10:00" (Months) and "1*.3.2024 10:00" (Like) are both rejected.
            if (_precision != Precision.Days && m.Groups["timePart"].Success)
                throw new FormatException("value");


            // Time wildcards survive only after a full numeric date; e.g. "15.3.2024 1*" becomes a
            // Like pattern.
            if (m.Groups["hourNumber"].Success)
            {
                _hour = Int32.Parse(m.Groups["hourNumber"].Value);
                if (_precision != Precision.Like)
                    _precision = (Precision)Math.Max((int)Precision.Hours, (int)_precision);
            }
            else if (m.Groups["hourLike"].Success)
            {
                _hourLike = m.Groups["hourLike"].Value;
                _precision = Precision.Like;
            }

            if (m.Groups["minNumber"].Success)
            {
                _minute = Int32.Parse(m.Groups["minNumber"].Value);
                if (_precision != Precision.Like)
                    _precision = (Precision)Math.Max((int)Precision.Minutes, (int)_precision);
            }
            else if (m.Groups["minLike"].Success)
            {
                _minuteLike = m.Groups["minLike"].Value;
                _precision = Precision.Like;
            }
            if (m.Groups["secNumber"].Success)
            {
                _second = Int32.Parse(m.Groups["secNumber"].Value);
                if (_precision != Precision.Like)
                    _precision = (Precision)Math.Max((int)Precision.Seconds, (int)_precision);
            }
            else if (m.Groups["secLike"].Success)
            {
                _secondLike = m.Groups["secLike"].Value;
                _precision = Precision.Like;
            }

            // Pattern values return before defaulting and range checks, so their numeric parts are
            // not validated. OutputType String then makes the bound properties throw and makes
            // LikeExpression available.
            if (_precision == Precision.Like)
            {
                OutputType = DbType.String;
                return;
            }

            // Missing time parts become 0 before validation. In the range test, the month and year
            // tests come before DaysInMonth, whose arguments must be in range; e.g. "15.13.2024"
            // fails on the month test without reaching it.
            if (_hour == -1)
                _hour = 0;
            if (_minute == -1)
                _minute = 0;
            if (_second == -1)
                _second = 0;


            // Ranges are checked against the length of the month, so "31.2." is rejected here.
            if (_month <= 0 || _month >= 13 ||
                _day <= 0 || _day >= 32 ||
                _year < 1 || _day > DateTime.DaysInMonth(_year, _month) ||
                _hour >= 24 || _minute >= 60 || _second >= 60)
                throw new FormatException("value");

            // A year-month value must resolve to the first day of its month, and a year-only value
            // to January.
            if ((int)_precision <= (int)Precision.Months && _day != 1) // jenom rok a mesic
                throw new FormatException("value");

            if ((int)_precision <= (int)Precision.Years && _month != 1) // jenom rok
                throw new FormatException("value");

        }

        /// <summary>
        /// Counts occurrences of c by searching again from just after each hit; e.g. "1**" with '*'
        /// gives 2, and a string without c gives 0.
        /// </summary>
        private int CharCount(string value, char c)
        {
            int pos = value.IndexOf(c, 0);
            int count;
            for (count = 0; pos != -1; pos = value.IndexOf(c, pos + 1))
                count++;
            return count;
        }

        /// <summary>
        /// Raw text of parts captured by a Like group, set only for parts not given as plain
        /// numbers; LikeExpression writes them in place of the numeric field.
        /// </summary>
        private string _yearLike;
        private string _monthLike;
        private string _dayLike;
        private string _hourLike;
        private string _minuteLike;
        private string _secondLike;

        /// <summary>
        /// Only for non-pattern values. Builds the earliest instant from the stored parts, with
        /// defaulted time parts at 0, then converts it from the current person's local time to UTC.
        /// </summary>
        public DateTime LowerBound
        {
            get
            {
                if (OutputType != DbType.DateTime && OutputType != DbType.Date)
                    throw new InvalidOperationException();

                var date = new DateTime(_year, _month, _day, _hour, _minute, _second, 0, DateTimeKind.Unspecified);
                return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
            }
        }

        /// <summary>
        /// Returns the last millisecond covered by the precision, converted to UTC. For March 2024
        /// at Months precision, it builds 1 March 23:59:59.999, adds a month to reach 1 April, and
        /// steps back a day to 31 March 23:59:59.999.
        /// </summary>
        public DateTime UpperBound
        {
            get
            {
                if (OutputType != DbType.DateTime && OutputType != DbType.Date)
                    throw new InvalidOperationException();

                int day = _day;
                DateTime date;
                switch (_precision)
                {
                    case Precision.Years:
                        date = new DateTime(_year, 12, 31, 23, 59, 59, 999, DateTimeKind.Unspecified);
                        return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
                    case Precision.Months:
                        date = new DateTime(_year, _month, 1, 23, 59, 59, 999, DateTimeKind.Unspecified);
                        date = date.AddMonths(1);
                        date = date.AddDays(-1);
                        return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
                    case Precision.Days:
                        date = (new DateTime(_year, _month, day, 23, 59, 59, 999, DateTimeKind.Unspecified));
                        return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
                    case Precision.Hours:
                        date = (new DateTime(_year, _month, day, _hour, 59, 59, 999, DateTimeKind.Unspecified));
                        return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
                    case Precision.Minutes:
                        date = (new DateTime(_year, _month, day, _hour, _minute, 59, 999, DateTimeKind.Unspecified));
                        return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
                    case Precision.Seconds:
                        date = (new DateTime(_year, _month, day, _hour, _minute, _second, 999, DateTimeKind.Unspecified));
                        return PersonPrincipal.CurrentPerson.ConvertLocalDateToUtc(date);
                    default:
                        return LowerBound;
                }
            }
        }

        /// <summary>
        /// Expresses the time of day as a fraction of 24 hours; e.g. 06:00:00 gives 0.25 and
        /// 12:30:00 gives 12.5/24, about 0.5208.
        /// </summary>
        public double LowerTimeBound
        {
            get
            {
                if (OutputType != DbType.DateTime)
                    throw new InvalidOperationException();

                return (_hour + (_minute / 60.0) + (_second / 3600.0)) / 24.0;
            }
        }

        /// <summary>
        /// Months and Days return one fixed fraction. Hours and Minutes add fixed fractions to the
        /// hour, or to the hour and minute. Every other precision, including Years and Seconds,
        /// returns LowerTimeBound.
        /// </summary>
        public double UpperTimeBound
        {
            get
            {
                if (OutputType != DbType.DateTime)
                    throw new InvalidOperationException();

                switch (_precision)
                {
                    case Precision.Months:
                    case Precision.Days:
                        return 0.9999884259259261;

                    case Precision.Hours:
                        return (_hour + 0.9833333333333333 + 0.01638888888888889) / 24.0;

                    case Precision.Minutes:
                        return (_hour + (_minute / 60.0) + 0.01638888888888889) / 24.0;

                    default:
                        return LowerTimeBound;

                }
            }
        }

        /// <summary>
        /// This type exposes its value only through the bound properties and LikeExpression, never
        /// as a single object.
        /// </summary>
        public override object Value
        {
            get { throw new NotSupportedException(); }
        }

        public override string Render(Dapper.DynamicParameters parameters)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rebuilds the value as day.month.year with an optional hour[:minute[:second]]. Numeric
        /// parts below 10 are padded to two digits and wildcard parts are written as typed. E.g.
        /// "1*.3.2024" becomes "1*.03.2024", and a year-month ISO pattern is also emitted in
        /// day-first order.
        /// </summary>
        public string LikeExpression
        {
            get
            {
                if (OutputType != DbType.String)
                    throw new InvalidOperationException();

                var expression = "";

                if (_day > 0)
                    expression = !_day.ToString().EndsWith("*") ? ((_day < 10) ? $"0{_day}" : _day.ToString()) : _day.ToString();
                else
                    expression = _dayLike;

                expression += ".";

                if (_month > 0)
                    expression += !_month.ToString().EndsWith("*") ? ((_month < 10) ? $"0{_month}" : _month.ToString()) : _month.ToString();
                else
                    expression += _monthLike;

                expression += ".";

                // The year is written as parsed, so a two-digit year appears as four digits.
                if (_year > 0)
                    expression += string.Format("{0}", _year);
                else
                    expression += _yearLike;

                // Each time part, with its separator, is appended only when its number is positive
                // or it was given as a pattern.
                if (_hour > 0)
                {
                    expression += " ";
                    expression += !_hour.ToString().EndsWith("*") ? ((_hour < 10) ? $"0{_hour}" : $"{_hour}") : _hour.ToString();
                }
                else if (!string.IsNullOrEmpty(_hourLike))
                {
                    expression += " ";
                    expression += string.Format("{0}", _hourLike);
                }

                if (_minute > 0)
                {
                    expression += ":";
                    expression += !_minute.ToString().EndsWith("*") ? ((_minute < 10) ? $"0{_minute}" : $"{_minute}") : _minute.ToString();
                }
                else if (!string.IsNullOrEmpty(_minuteLike))
                {
                    expression += ":";
                    expression += string.Format("{0}", _minuteLike);
                }

                if (_second > 0)
                {
                    expression += ":";
                    expression += !_second.ToString().EndsWith("*") ? ((_second < 10) ? $"0{_second}" : $"{_second}") : _second.ToString();
                }
                else if (!string.IsNullOrEmpty(_secondLike))
                {
                    expression += ":";
                    expression += string.Format("{0}", _secondLike);
                }

                return expression;
            }
        }

    }


    /// <summary>
    /// Maps T to a DbType for string, int, double, DateTime, bool and decimal; for any other T the
    /// constructor leaves OutputType unchanged.
    /// </summary>
    public class ValueExpression<T> : ValueExpression
    {
        public T TokenValue { get; private set; }

        public ValueExpression(ColumnDefinition column, T value, bool exact = true)
            : base(column, exact)
        {
            TokenValue = value;

            if (typeof(T) == typeof(string))
                OutputType = DbType.String;
            else if (typeof(T) == typeof(int))
                OutputType = DbType.Int32;
            else if (typeof(T) == typeof(double))
                OutputType = DbType.Double;
            else if (typeof(T) == typeof(DateTime))
                OutputType = DbType.DateTime;
            else if (typeof(T) == typeof(bool))
                OutputType = DbType.Boolean;
            else if (typeof(T) == typeof(decimal))
                OutputType = DbType.Decimal;
        }

        public override string Render(Dapper.DynamicParameters parameters)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the stored TokenValue boxed as object.
        /// </summary>
        public override object Value
        {
            get { return TokenValue; }
        }
    }
}
