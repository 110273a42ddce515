using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Http;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Data.SqlTypes;

namespace Mimerex.WebApp.Models;

/// <summary>
/// Date and time form input kept as culture-formatted strings plus RFC hidden fields, converted to
/// and from a UTC value.
/// </summary>
public class CustomDateTimeModel
{
    private string _rfcLocalDate;
    private string _rfcLocalTime;
    private string _rfcLocalDateMonth;

    /// <summary>
    /// Création d'une nouvelle instance du modèle.
    /// </summary>
    /// <param name="initialUtcValue">Valeur initiale, DateTime UTC.</param>
    /// <param name="showSeconds">Défini si les secondes sont visibles (affichage de la valeur actuelle).</param>
    /// <param name="showOnlyDate">If you need the time field not to show anymore</param>
    public CustomDateTimeModel(DateTime? initialUtcValue, bool showSeconds = true, bool showOnlyDate = false)
    {
        this.ShowSeconds = showSeconds;
        this.ShowOnlyDate = showOnlyDate;
        if (initialUtcValue.HasValue)
            this.Value = initialUtcValue.Value; // This is a UTC value, converted to local time by the Value setter
        else
            this.Value = null;
        this.Valid = true;
    }

    public CustomDateTimeModel()
    {
        this.ShowSeconds = true;
        this.ShowOnlyDate = false;
        this.Valid = true;
    }

    public CustomDateTimeModel(HttpContext context, string propertyPrefix)
    {
        ShowSeconds = true;
        ShowOnlyDate = false;

        if (context.GetParam(propertyPrefix + ".dateOnly") is not null)
        {
            // Only the exact text "true", case ignored, turns on date-only display.
            ShowOnlyDate = context.GetParam(propertyPrefix + ".dateOnly").ToLower() == "true";
        }

        HasValue = (context.GetParam(propertyPrefix + ".HasValue") is not null) &&
                                    (context.GetParam(propertyPrefix + ".HasValue").StartsWith("true", StringComparison.CurrentCultureIgnoreCase));

        // Read before RfcLocalDate, whose setter also sets HasValue from whether the date is
        // empty.
        if (context.GetParam(propertyPrefix + ".UseRfcDateTime") is not null)
            UseRfcDateTime = (context.GetParam(propertyPrefix + ".UseRfcDateTime") is not null) &&
                                    (context.GetParam(propertyPrefix + ".UseRfcDateTime").StartsWith("true", StringComparison.CurrentCultureIgnoreCase));

        if (context.GetParam(propertyPrefix + ".RfcLocalDate") is not null)
            RfcLocalDate = context.GetParam(propertyPrefix + ".RfcLocalDate");
        if (context.GetParam(propertyPrefix + ".RfcLocalTime") is not null)
            RfcLocalTime = context.GetParam(propertyPrefix + ".RfcLocalTime");
        if (context.GetParam(propertyPrefix + ".Date") is not null)
            Date = context.GetParam(propertyPrefix + ".Date");
        if (context.GetParam(propertyPrefix + ".Time") is not null)
            Time = context.GetParam(propertyPrefix + ".Time");
    }

    public bool Valid { get; private set; }

    public DateTime? Value
    {
        get
        {
            // Invalid input reads as null, not as an exception.
            if (!Validate()) return null;

            if (HasValue)
            {
                DateTime b;
                if (UseRfcDateTime)
                {
                    b = DateTime.ParseExact(RfcLocalDateTime, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
                }
                else
                {
                    if (MonthOnly)
                    {
                        b = DateTime.ParseExact(DateMonth, "MMMM - yyyy", CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Time))
                        {
                            b = DateTime.ParseExact(Date, "d", CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                        }
                        else
                        {
                            try
                            {
                                // Tries the long format with seconds first, then the short one
                                // without.
                                b = DateTime.ParseExact(Date + " " + Time, "G", CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                            }
                            catch (FormatException)
                            {
                                b = DateTime.ParseExact(Date + " " + Time, "g", CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                            }
                        }
                    }
                }

                // Parsed text is local time; it is turned into UTC unless conversion is switched
                // off.
                if (NoTimezoneConversion) return b;
                else return b.ToUtc();
            }
            else
                return null;
        }
        set
        {
            if (value.HasValue)
            {
                // The incoming value is taken as UTC and shown in the current person's time zone.
                var localValue = NoTimezoneConversion ? value.Value : PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(value.Value);

                this.Date = localValue.ToString("d");
                this.Time = localValue.ToString(ShowSeconds ? "T" : "t");

                this._rfcLocalDate = localValue.ToString("yyyy-MM-dd");
                this._rfcLocalTime = localValue.ToString("HH:mm");
                this._rfcLocalDateMonth = localValue.ToString("yyyy-MM");

                // Clearing the value leaves DateMonth and the RFC month field as they were.
                this.DateMonth = localValue.ToString("MMMM - yyyy");
            }
            else
            {
                this.Date = null;
                this.Time = null;

                this._rfcLocalDate = null;
                this._rfcLocalTime = null;
            }

            // Set last because the field setters above do not touch HasValue.
            this.HasValue = value.HasValue;
        }
    }

    public bool Validate()
    {
        this.Valid = true;
        if (HasValue)
        {
            if (!UseRfcDateTime)
            {
                DateTime _oDate;
                if (MonthOnly)
                {
                    if (!string.IsNullOrEmpty(DateMonth))
                    {
                        if (!DateTime.TryParseExact(DateMonth, "MMMM - yyyy", CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out _oDate))
                            this.Valid = false;
                    }
                    else
                    {
                        this.Valid = false;
                    }
                }
                else
                {
                    //Ajout si la date n'est pas entre la date minimum et maximum SQL, la valeur est "invalide" (786)
                    var _oDateWithSql = DateTime.Now;
                    // Dates outside the SQL datetime range count as invalid, and a valid date is
                    // rewritten to the short date pattern so the exact parse below can read it.
                    if (DateTime.TryParse(Date, out _oDateWithSql) && IsDateWithinSqlRange(_oDateWithSql))
                    {
                        // sometimes localization is in effect and short date may be translated to something we cannot parse.
                        // for yy-mm-dd and a month name we convert it back to short date, for moth name we have converted it using exact format anyway
                        Date = _oDateWithSql.ToShortDateString();
                    }
                    else
                    {
                        this.Valid = false;
                    }

                    //Si l'heure ne peut pas être parsée (786)
                    DateTime _oTime;
                    // Normalizes the time to the long time pattern so the "G" parse below accepts
                    // it.
                    if (DateTime.TryParse(Time, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out _oTime))
                    {
                        Time = _oTime.ToLocalTime().ToString("T");
                    }
                    // Both checks run after the rewrites above, so they test the normalized
                    // strings.
                    if (string.IsNullOrEmpty(Time))
                    {
                        if (!DateTime.TryParseExact(Date, "d", CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out _oDate))
                            this.Valid = false;
                    }
                    else
                    {
                        if (!DateTime.TryParseExact(Date + " " + Time, "G", CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out _oDate))
                        {
                            if (!DateTime.TryParseExact(Date + " " + Time, "g", CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out _oDate))
                                this.Valid = false;
                        }
                    }
                }
            }
            else
            {
                if (UseRfcDateTime)
                {
                    DateTime _oDate;
                    // The RFC value must be exactly "yyyy-MM-ddTHH:mm" in invariant culture, e.g.
                    // "2024-01-31T09:05".
                    if (!DateTime.TryParseExact(RfcLocalDateTime, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out _oDate))
                        this.Valid = false;
                }
            }
        }
        return this.Valid;
    }

    public string Date { get; set; }

    public string Time { get; set; }

    // for internal use only and month only field
    public string DateMonth { get; set; }

    // for internal use only
    public bool ShowSeconds { get; set; }

    // if you want to show only the date in the view
    public bool ShowOnlyDate { get; set; }

    //if you want only the month selecter in the field
    public bool MonthOnly { get; set; }

    // for special inputs from forms where we do not want timezone conversions
    public bool NoTimezoneConversion { get; set; }

    public string RfcLocalDate
    {
        get => HasValue ? _rfcLocalDate : ""; // hidden field used by date selector
        // Setting a non-empty date marks the model as having a value; an empty one clears it.
        set { _rfcLocalDate = value; HasValue = !string.IsNullOrEmpty(value); }
    }

    public string RfcLocalTime
    {
        get => HasValue ? _rfcLocalTime : ""; // hidden field used by date selector
        set { _rfcLocalTime = value; }
    }

    public string RfcLocalDateMonth
    {
        get => HasValue ? _rfcLocalDateMonth : ""; // hidden field used by month selector
        set { _rfcLocalDateMonth = value; HasValue = !string.IsNullOrEmpty(value); }
    }

    private string RfcLocalDateTime
    {
        get
        {
            if (!HasValue) return "";

            if (!string.IsNullOrEmpty(_rfcLocalDate))
            {
                // A date without a time defaults to midnight.
                return _rfcLocalDate + "T" + (string.IsNullOrEmpty(_rfcLocalTime) ? "00:00" : _rfcLocalTime);
            }
            if (!string.IsNullOrEmpty(_rfcLocalDateMonth))
            {
                // A month-only value becomes the first day at midnight, e.g. "2024-03" gives
                // "2024-03-01T00:00".
                return _rfcLocalDateMonth + "-01T00:00";
            }

            return "";
        }
    }

    private static string RemoveIE11Mess(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        // Removes the left-to-right mark character that can appear inside date strings.
        return input.Replace("\u200E", "");
    }

    private bool IsDateWithinSqlRange(DateTime date)
    {
        // SQL datetime covers 1753-01-01 to 9999-12-31; DateTime accepts earlier years.
        var minDate = (DateTime)SqlDateTime.MinValue;
        var maxDate = (DateTime)SqlDateTime.MaxValue;
        return date >= minDate && date <= maxDate;
    }

    // "HasValue" is reserved in .NET Nullables, so it sits at the bottom of this class
    public bool HasValue { get; set; }

    /// <summary>
    /// depending on used browser, datetimemodel client side validator allows user to input part of date in invlaid format, if that part is in the middle
    /// this flag allows us to sent it in RFC format that does not have such problems.
    /// </summary>
    public bool UseRfcDateTime { get; set; }
}
