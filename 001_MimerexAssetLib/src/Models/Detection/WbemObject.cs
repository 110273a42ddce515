/*
 * Fills a tblWbemObject row from WMI property text and stores it through the repository. SetValue
 * finds the target property by name via reflection, trims the text to 255 characters, and converts
 * it to the property's type. Dates go through WmiDateToDateTime, which tries a fixed list of
 * textual formats in turn and returns null when none match. SaveGetId hands the filled object to
 * StoreWbemObject and returns the long it gives back.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection;

internal class WbemObject : tblWbemObject
{
	private readonly IDetectionRepository detectionRepository;
	private readonly ILogger logger;

	public WbemObject(IDetectionRepository detectionRepository, ILogger logger)
	{
		this.detectionRepository = detectionRepository;
		this.logger = logger;
	}

	public void SetValue(string propertyName, string? value)
	{
		// Truncation happens before any conversion, so a 300-character value keeps only its first
		// 255 characters whatever the target type.
		const int maxChars = 255;
		// A null value leaves the property at whatever it already holds.
		if (value == null) return;

		if (value.Length > maxChars) value = value[..maxChars];

		var property = this.GetType().GetProperty(propertyName);
		// The reflection lookup is case-sensitive and finds public properties only; an unknown
		// name throws NullReferenceException naming the column.
		if (property is null) throw new NullReferenceException("tblWbemObject: Unknown column name: '" + propertyName + "'");

		var type = property.PropertyType;

		if (type == typeof(string))
		{
			property.SetValue(this, value);
		}
		else if ((type == typeof(Boolean)) || (type == typeof(Boolean?)))
		{
			// Only the exact text "1" gives true; "0", "true" or any other text gives false.
			property.SetValue(this, value == "1");
		}
		else if ((type == typeof(double)) || (type == typeof(double?)))
		{
			// WMI writes decimals with a point whatever the machine's culture;
			// non-numeric text throws FormatException.
			property.SetValue(this, Convert.ToDouble(value, CultureInfo.InvariantCulture));
		}
		else if ((type == typeof(int)) || (type == typeof(int?)))
		{
			// Convert.ToInt32 and ToInt64 use the current culture and throw on non-numeric or
			// out-of-range text.
			property.SetValue(this, Convert.ToInt32(value));
		}
		else if ((type == typeof(long)) || (type == typeof(long?)))
		{
			property.SetValue(this, Convert.ToInt64(value));
		}
		else if ((type == typeof(DateTime)) || (type == typeof(DateTime?)))
		{
			var convertedDate = WmiDateToDateTime(value);
			// Text that no pattern recognises is logged as a warning, and the property is set to
			// null.
			if (value is not null && convertedDate is null) logger.LogWarning("Unknown date format '{value}'", value);
			property.SetValue(this, WmiDateToDateTime(value));
		}
	}

	public long SaveGetId()
	{
		return detectionRepository.StoreWbemObject(this);
	}

	/// <summary>
	///		Parses WMI and other known date formats as local DateTime.
	/// </summary>
	public static DateTime? WmiDateToDateTime(string? date)
	{
		if (date is null) return null;

		// pattern: 12.03.2014 03:16:49
		Regex regex = new("^[0-9]{1,2}[.][ ]{0,1}[0-9]{1,2}[.][ ]{0,1}[0-9]{4} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
		// An optional space may follow each dot; all spaces are then removed, so "12. 3.2014
		// 03:16:49" becomes "12.3.201403:16:49" and fits the joined format.
		if (regex.IsMatch(date))
		{
			date = date.Replace(" ", "");
			if (DateTime.TryParseExact(date, "d.M.yyyyH:m:s", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			// Once a pattern matches, a failed parse (say month 13) returns null without trying
			// the later patterns.
			return null;
		}

		// pattern: 2023-6-27 12:34:33:819
		Regex regex2 = new("^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}:[0-9]{3}$");
		if (regex2.IsMatch(date))
		{
			if (DateTime.TryParseExact(date, "yyyy-M-d H:m:s:fff", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// pattern: 20200915184901.670768+120
		Regex regex1 = new("^[0-9]{14}[.][0-9]{6}[+-][0-9]{3}$");
		if (regex1.IsMatch(date))
		{
			const int maxStringDateTimeLength = 21;
			// A full value is 25 characters; keeping 21 drops the "+120" offset, so the time is
			// read as local and not shifted.
			if (date.Length > maxStringDateTimeLength) date = date[..maxStringDateTimeLength];
			if (DateTime.TryParseExact(date, "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// pattern: 20200915184901
		Regex regex3 = new("^[12][0-9]{13}$");
		// Fourteen digits starting with 1 or 2, i.e. a year from 1000 to 2999 with no fraction.
		if (regex3.IsMatch(date))
		{
			if (DateTime.TryParseExact(date, "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// pattern: 4.9.2018
		Regex regex4 = new("^[0-9]{1,2}[.][ ]{0,1}[0-9]{1,2}[.][ ]{0,1}[0-9]{4}$");
		if (regex4.IsMatch(date))
		{
			if (DateTime.TryParseExact(date, "d.M.yyyy", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// pattern: 4/9/2018
		Regex regex5 = new("^[0-9]{1,2}\\/[0-9]{1,2}\\/[0-9]{4}$");
		if (regex5.IsMatch(date))
		{
			// Month comes first: "4/9/2018" is 9 April 2018.
			if (DateTime.TryParseExact(date, "M/d/yyyy", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// pattern: 12/8/2012 9:05:36 AM
		Regex regex51 = new("^[0-9]{1,2}\\/[0-9]{1,2}\\/[0-9]{4} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2} (AM|PM)$");
		if (regex51.IsMatch(date))
		{
			// "12/8/2012 9:05:36 AM" reads as 8 December 2012, 09:05:36.
			if (DateTime.TryParseExact(date, "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// pattern: 28.6.22 12:30:24
		Regex regex52 = new("^[0-9]{1,2}[.][0-9]{1,2}[.][0-9]{2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
		if (regex52.IsMatch(date))
		{
			// The two-digit year goes through the invariant calendar, so "28.6.22" becomes 28 June
			// 2022.
			if (DateTime.TryParseExact(date, "d.M.yy H:m:s", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}
			return null;
		}

		// Any other shape, such as "2018-09-04" without a time, yields null.
		return null;
	}
}
