using System.Runtime;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mimerex.API.Resources;
using Ganss.Xss;
using AngleSharp.Css.Values;
using Mimerex.Global;
namespace Mimerex.API.Utils;

public static class StringExtensions
{
	/// <summary>
	/// The idea here is to drop the pesky culture parameter from the string.Contains method
	/// When compared with other conditions it just creates a coding horror
	/// there were strings with like 4 chained | conditions!
	/// </summary>
	/// <param name="source"></param>
	/// <param name="value"></param>
	/// <param name="comparsionType"></param>
	/// <returns></returns>
	public static bool Contains(this string source, string value, StringComparison comparsionType)
    {
        // An empty value always matches, because IndexOf returns 0 for an empty search string.
        return source.IndexOf(value, comparsionType) >= 0;
    }

	public static bool ContainsIgnoreCase(this string source, string value)
	{
		return source.Contains(value, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Doubles single quotes so the text can sit inside a single-quoted SQL literal, e.g. O'Brien
	/// becomes O''Brien. Null becomes an empty string, not NULL.
	/// </summary>
	public static string EscapeSql(string text)
	{
		if (text == null)
		{
			return "";
		}
		return text.Replace("'", "''");
	}

    /// <summary>
    /// Escapes the special characters in a 'like' value tobea ble to use
    /// in an ODBC LIKE clause
    /// </summary>
    /// <param name="value">value</param>
    /// <returns>escpaed value</returns>
    public static string? EscapeLikeValue(this string? value)
	{
		if (value == null)
			return null;

		StringBuilder sb = new StringBuilder();
        char perviousLetter = ' ';

        // Backslashes are doubled before the loop adds its own escape backslashes, so the added
        // ones are not doubled again. For example, a\b becomes a\\b.
        value = value.Replace("\\", "\\\\");

        for (int i = 0; i < value.Length; i++)
        {
            char letter = value[i];

            // Only the pair ".*" becomes a wildcard: the '.' already appended is replaced by '%',
            // so "a.*b" becomes "a%b". A lone '*' or '.' stays literal. A '*' at the start never
            // matches, because the previous letter starts as a space.
            if (letter == '*' && perviousLetter == '.')
            {
                sb.Remove(sb.Length - 1, 1);
                sb.Append('%');
                perviousLetter = letter;
                continue;
            }

            switch (letter)
            {
                // A literal '%', '_', '[' or ']' is prefixed with a backslash, e.g. "50%" becomes
                // "50\%".
                case '%':
                case '_':
                case '[':
                case ']':
                    sb.Append('\\').Append(letter);
					perviousLetter = letter;
					break;
                default:
                    sb.Append(letter);
					perviousLetter = letter;
					break;
            }
        }

        return sb.ToString();
	}

	public static string? ToHoursAndMinutesFormat(this string stringValue)
	{
		// Parses with the current culture. For example, 1.5 gives 1 hour 30 minutes, and -0.25
		// gives "-0" with 15 minutes.
		if (double.TryParse(stringValue, out double hours))
		{
			string negativeSign="";
			if (hours < 0)
				negativeSign = "-";

			double realHours = Math.Floor(Math.Abs(hours));
			double minutes = Math.Round((Math.Abs(hours) - realHours) * 60);
			// Rounding can give 60 minutes, e.g. 2.995 hours gives 59.7, which rounds to 60. It is
			// carried into the hours, so the result is 3 and 00 rather than 2 and 60.
			if(minutes == 60) {
				realHours += 1;
				minutes = 0;
			}
			
			// The placeholder must have exactly one colon. Otherwise both units are left empty and
			// only the numbers are shown.
			var numPlaceHold = Localization.HoursMinutesPlaceholder.Split(':');
			string placeholder_1 = string.Empty;
			string placeholder_2 = string.Empty;
			if (numPlaceHold.Length == 2)
			{
				placeholder_1 = numPlaceHold[0];
				placeholder_2 = numPlaceHold[1];
			}
			// The 00 format always pads minutes to two digits, e.g. 1.1 hours gives minutes 06.
			return String.Format("{0}{1}{2} {3:00}{4}", negativeSign, realHours, placeholder_1, minutes, placeholder_2);
		}
		return null;
	}

	public static string? TrimToLength(this string? originalString, int maximumLength)
	{
		if (originalString == null)
		{
			return null;
		}

		// Null is returned before the range check, so null input never throws, even with a
		// negative length.
		if (maximumLength < 0) throw new ArgumentOutOfRangeException(nameof(maximumLength));
		if (originalString.Length > maximumLength)
			return originalString.Remove(maximumLength);
		return originalString;
	}

	/// <summary>
	/// Cleans e-mail HTML with HtmlSanitizer. A fragment is sanitized as is. A full document keeps
	/// meta, style and title and is sanitized as a document.
	/// </summary>
	public static string? StripJavaScript(this string originalString, bool onlyHtmlFragment = true)
	{
		if (string.IsNullOrEmpty(originalString))
			return originalString;

		HtmlSanitizer? sanitizer = new HtmlSanitizer();

		if (!onlyHtmlFragment)
		{
			// Only sanitize "body" content on full html documents to prevent
			// breaking the following features: meta, view source, print html
			sanitizer.AllowedTags.Add("meta");
			sanitizer.AllowedTags.Add("style");
			sanitizer.AllowedTags.Add("title");

			//remove disabling autocorrection on E-mail body by any of these meta tags
			sanitizer.AllowedAttributes.Remove("accept-charset");
			sanitizer.AllowedAttributes.Remove("charset");
		}

		sanitizer.AllowedSchemes.Add("mailto");
		sanitizer.AllowedSchemes.Add("cid");
		sanitizer.AllowedAttributes.Add("class");
		sanitizer.AllowedAttributes.Add("style");

		// Setting Cancel keeps an attribute the sanitizer was about to drop. Each case below lists
		// the only attributes it rescues for that tag.
		sanitizer.RemovingAttribute += (s, e) =>
		{
			switch (e.Tag.TagName.ToLower())
			{
				case "hr":
					e.Cancel = e.Attribute.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase);
					return;

				case "article":
					e.Cancel = e.Attribute.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase);
					return;

				case "img":
					if (e.Attribute.Value.StartsWith("[$cid:", StringComparison.InvariantCultureIgnoreCase))
						e.Cancel = true;
					return;

				case "meta":
					// Every meta attribute is kept except event handlers starting with "on".
					e.Cancel = !e.Attribute.Name.StartsWith("on", StringComparison.InvariantCultureIgnoreCase);
					// Remove charset directives from content attribute
					if (e.Attribute.Name.Equals("content"))
					{
						// Any charset other than utf-8 is cut from content. For example,
						// "text/html; charset=windows-1250" becomes "text/html", while
						// "charset=utf-8" stays.
						string patternCharset = @";?\s*charset\s*=\s*(?!utf-8)[^;]+";
						e.Attribute.Value = Regex.Replace(e.Attribute.Value, patternCharset, "", RegexOptions.IgnoreCase);
					}

					return;
				case "div":
					e.Cancel =
						e.Attribute.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase) &&
						e.Attribute.Value.Contains("appendonsend", StringComparison.InvariantCultureIgnoreCase);
					return;

				case "span":
					if (e.Attribute.Name.StartsWith("data-", StringComparison.InvariantCultureIgnoreCase) && e.Tag.ClassList.Contains("mimerex-mention"))
						e.Cancel = true;
					return;
			}
		};

		string sanitizedString = string.Empty;

		// Workaround to prevent StackOverflowException when dealing with deeply nested HTML documents
		// In .NET Framework, the default thread stack size is 1MB, and that can be overruned easily while
		// handling very deep HTML documents. The search is to increase the stack size to 4MB.
		Thread thread = new Thread(() =>
		{
			// The hex flag is set only for the duration of the sanitize call and reset afterwards.
			// It must wrap the call, or colours are written in the default format.
			CssColorValue.UseHex = true; // Ensure colors are written in hexadecimal format in style attributes

			// Style elements inside the body are removed before sanitizing. Style elements in the
			// head survive when a full document is sanitized.
			originalString = RemoveStyleElementsInBody(originalString);

			// If not an HTML fragment then sanitize the <body> element
			if (onlyHtmlFragment)
			{
				sanitizedString = sanitizer.Sanitize(originalString);
			}
			else
			{
				sanitizedString = sanitizer.SanitizeDocument(originalString);
			}

			CssColorValue.UseHex = false; // Revert to default setting

		}, maxStackSize: 1024 * 1024 * 4);
		thread.Start();
		// The result is read only after Join, because sanitizedString is assigned on the worker
		// thread.
		thread.Join(); // Wait for the thread to finish but possible deadlock can occur...

		return sanitizedString;
	}

	/// <summary>
	/// Splits at the first "&lt;body", ignoring case. Everything before it is returned untouched,
	/// and input without a body tag is returned as is.
	/// </summary>
	private static string RemoveStyleElementsInBody(this string htmlContent)
	{
		if (string.IsNullOrWhiteSpace(htmlContent))
		{
			return htmlContent;
		}

		// Remove all style elements only from body
		var bodyIndex = htmlContent.IndexOf("<body", 0, StringComparison.OrdinalIgnoreCase);
		if (bodyIndex < 0)
		{
			// No body found, return original content
			return htmlContent;
		}

		var htmlUntilBody = htmlContent.Substring(0, bodyIndex);
		var bodyContent = htmlContent.Substring(bodyIndex);
		return htmlUntilBody + bodyContent.RemoveStyleElements();
	}

	/// <summary>
	/// Removes all style elements from a given HTML input.
	/// </summary>
	/// <param name="input"></param>
	/// <returns></returns>
	public static string RemoveStyleElements(this string input)
	{
		if (string.IsNullOrWhiteSpace(input))
		{
			return input;
		}

		//This pattern just recognizes the style element, but not the meta style element
		return Regex.Replace(input, @"<style.*?>.*?</style>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
	}

	/// <summary>
	/// Return first substring splitted by delimiter char.
	/// If string hasn't delimiter, return original string.
	/// </summary>
	/// <param name="orig">Original string.</param>
	/// <param name="delimiter">Delimiter char for splitting string.</param>
	/// <returns>Return first substring splitted by delimiter char.</returns>
	public static string? GetFirstInSplit(this string? orig, char delimiter = ',')
    {
        if (string.IsNullOrEmpty(orig))
        {
            return orig;
        }

        var splitted = orig?.Split(delimiter);
        if (splitted == null || !splitted.Any())
        {
            return orig;
        }

        // Without the delimiter, the whole string is the only element. For example, "a,b" gives
        // "a", and ",b" gives an empty string.
        return splitted.First();
    }

	public static List<int> ToIntList(this string source, char delim = ',')
	{
		var result = new List<int>();

		if (string.IsNullOrEmpty(source))
			return result;

		try
		{
			// One bad item empties the whole result rather than returning a partial list. For
			// example, "1,x,3" and "1,,3" both give an empty list, while "1, 2" gives 1 and 2.
			result = source.Split(delim).Select(int.Parse).ToList();
		}
		catch
		{
			// avoid throwing out of the function
		}

		return result;
	}

	/// <summary>
	/// Reverses the order of the three two-digit pairs, e.g. 0x123456 becomes "563412". Null uses
	/// the fixed default value.
	/// </summary>
	public static string GetTileColorHexaString(this int? tileColor)
	{
		int tile = 11957002;
		tile = tileColor ?? tile;
		string hexVal = tile.ToString("X6");
        while (hexVal.Length < 6)
        {
            hexVal = hexVal.Insert(0, "0");
        }

        return "" + hexVal[4] + hexVal[5] + hexVal[2] + hexVal[3] + hexVal[0] + hexVal[1];
	}

	/// <summary>
	/// If the URL ends with the string specified with omitString, the method  returns the same URL
	/// with the omitString removed. In all other cases the method just returns the original URL.
	/// </summary>
	/// <param name="url">URL string</param>
	/// <param name="suffix">the ending of the string to be trimmed.</param>
	/// <returns></returns>
	public static string TrimIfEndsWith(this string url, string suffix)
	{
		// Removes the suffix once, e.g. "a/b//" with "/" gives "a/b/".
		if (!url.EndsWith(suffix))
			return url;

		return url.Substring(0, url.Length - suffix.Length);
	}

	public static string StripNonPrintableCharacters(this string str)
	{
		if (string.IsNullOrEmpty(str))
			return str;

		// Tab, carriage return and line feed are control characters too, so line breaks are
		// removed.
		return new string(str.Where(c => !char.IsControl(c)).ToArray());
	}

	public static string ReplaceInvalidFileNameChars(this string fileName, char replaceChar = '\0')
	{
		if (string.IsNullOrEmpty(fileName))
			return fileName;

		var invalidChars = Path.GetInvalidFileNameChars();
		// The default replacement is the NUL character, so the length never changes.
		return new string(fileName.Select(c => invalidChars.Contains(c) ? replaceChar : c).ToArray());
	}

	/// <summary>
	/// Gets a stable hash code for the string.
	/// This method ensures that the hash code is stable across different runs of the application,
	/// unlike the default string.GetHashCode() which can vary between runs.
	/// </summary>
	/// <param name="str">The string to hash</param>
	/// <returns>A stable hash code for the string</returns>
	public static int GetStableHashCode(this string str)
	{
		// Overflow wraps instead of throwing. Changing the seed, the multiplier, the shift or the
		// final constant changes every hash. An empty string always gives 104729 + 15101 = 119830.
		unchecked
		{
			var hash = 104729;
			foreach (var c in str)
			{
				hash = (hash << 7) + 104729 * c;
			}
			return hash + 15101;
		}
	}

	public static string ToDbColumnName(this string str)
	{
		// Each run of non-alphanumeric characters becomes one underscore, and the result is cut to
		// 20 characters. Names that agree in their first 20 characters therefore map to the same
		// column name.
		var result = Regex.Replace(Regex.Replace(str.StripDiacritics().PascalCase(), @"[^A-Za-z0-9]", "_"), @"_+", "_");
		return new string(result.Take(20).ToArray());
	}

	/// <summary>
	/// Validates that a string is a valid comma-separated list.
	/// Format should be: item1, item2, item3 (with optional spaces after commas)
	/// No quotes or other special characters should be present.
	/// </summary>
	/// <param name="str">The string to validate</param>
	/// <returns>True if the string is a valid comma-separated list, false otherwise</returns>
	public static bool IsValidCommaSeparatedString(this string str)
	{
		// Null and whitespace-only input count as valid. "a,,b" and "a," are invalid because they
		// contain empty items.
		if (string.IsNullOrWhiteSpace(str))
		{
			return true; // Empty strings are valid
		}

		// Split by comma and validate each item
		var items = str.Split(',');
		foreach (var item in items)
		{
			var trimmedItem = item.Trim();
			
			// Each item after trimming should not be empty
			if (string.IsNullOrWhiteSpace(trimmedItem))
			{
				return false;
			}

			// Check for invalid characters (quotes, etc.)
			if (trimmedItem.Contains('"') || trimmedItem.Contains('\''))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Normalizes a comma-separated list to have consistent spacing.
	/// Format: item1, item2, item3
	/// </summary>
	/// <param name="str">The comma-separated string</param>
	/// <returns>Normalized comma-separated string</returns>
	public static string UnifyListWhitespaces(this string str)
	{
		// Empty items are kept, so "a ,b,, c" becomes "a, b, , c".
		var items = str.Split(',');
		for (int i=0; i < items.Length; i++)
		{
			items[i] = items[i].Trim();
		}

		var normalized = string.Join(", ", items);
		return normalized;
	}

	/// <summary>
	/// Checks if a string contains only digits (0-9).
	/// </summary>
	/// <param name="str">The string to check</param>
	/// <returns>True if the string contains only digits, false otherwise</returns>
	public static bool IsDigit(this string str)
	{
		// An empty string returns true.
		foreach (var ch in str)
		{
			if (!char.IsDigit(ch))
			{
				return false;
			}
		}
		return true;
	}

	public static double ToDoubleValue(this string value, int localeId)
	{
		// An unknown locale id makes GetCultureInfo throw.
		CultureInfo culture = CultureInfo.GetCultureInfo(localeId);
		string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
		string thousandsSeparator = culture.NumberFormat.NumberGroupSeparator;
		// Handle different locale formats that JavaScript doesn't support
		if (decimalSeparator == "." && value.Contains(','))
		{
			// US/UK/Ireland/Canada locale: comma is thousands separator, period is decimal
			// Validate the format
			if (!Regex.IsMatch(value, @"^\d{1,3}(,\d{3})*(\.\d+)?$"))
			{
				throw new FormatException($"Value '{value}' is not a valid number.");
			}
		}
		else if (decimalSeparator == "," && value.Contains('.'))
		{
			// DE/FR/HU/PT/BR locale: period is thousands separator, comma is decimal
			// Validate the format
			if (!Regex.IsMatch(value, @"^\d{1,3}(\.\d{3})*(,\d+)?$"))
			{
				throw new FormatException($"Value '{value}' is not a valid number.");
			}
		}

		// NumberStyles.Number accepts a leading sign, group separators and a decimal point.
		if (double.TryParse(value, NumberStyles.Number, culture, out double durationAmount))
			return durationAmount;

		// If still fails, try invariant culture as fallback
		if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out durationAmount))
			return durationAmount;

		throw new FormatException($"Value '{value}' is not a valid number.");
	}

	public static string ReplaceNonBreakingSpaces(this string value)
	{
		// Replace non-breaking spaces (U+00A0) with regular spaces (U+0020)
		return value.Replace('\u00A0', ' ');
	}

	/// <summary>
	/// Parses a comma-separated list of values from a braced string like "{value1,value2,value3}" or "[value1,value2,value3]".
	/// </summary>
	/// <param name="input">The input string containing comma-separated values within braces or brackets (e.g., "{alpha,beta}" or "[alpha,beta]")</param>
	/// <returns>A List of strings containing the parsed values, with whitespace trimmed and empty entries removed</returns>
	public static List<string> ParseBraceCommaList(this string input)
	{
		// For example, " {a, ,b} " gives a and b. Brackets are removed only as a matching pair, so
		// "{a]" stays a single item.
		if (string.IsNullOrWhiteSpace(input))
			return new List<string>();

		input = input.Trim();

		// Remove braces/brackets if present
		if (input.Length >= 2)
		{
			var firstChar = input[0];
			var lastChar = input[input.Length - 1];

			// Check if it's enclosed in braces {} or brackets []
			if ((firstChar == '{' && lastChar == '}') || (firstChar == '[' && lastChar == ']'))
			{
				input = input.Substring(1, input.Length - 2);
			}
		}

		// Split by comma and trim whitespace from each item
		return input.Split(',', StringSplitOptions.RemoveEmptyEntries)
					.Select(s => s.Trim())
					.Where(s => s.Length > 0)
					.ToList();
	}

	/// <summary>
	/// Converts a PascalCase string to camelCase.
	/// If the first letter is already lowercase, returns the string unchanged.
	/// </summary>
	/// <param name="str">The PascalCase string to convert</param>
	/// <returns>The camelCase version of the string, or the original if already camelCase</returns>
	public static string ToCamelCase(this string str)
	{
		if (string.IsNullOrEmpty(str) || !char.IsUpper(str[0]))
			return str;
		
		if (str.Length == 1)
			return str.ToLowerInvariant();
		
		return char.ToLowerInvariant(str[0]) + str.Substring(1);
	}

	/// <summary>
	/// Converts a string to PascalCase by uppercasing the first letter.
	/// If the first letter is already uppercase, returns the string unchanged.
	/// </summary>
	/// <param name="str">The string to convert to PascalCase</param>
	/// <returns>The PascalCase version of the string, or the original if already PascalCase</returns>
    public static string ToPascalCase(this string str)
    {
		if (string.IsNullOrEmpty(str))
			return str;

		if (str.Length == 1)
			return str.ToUpperInvariant();

		return char.ToUpperInvariant(str[0]) + str.Substring(1);
	}

	/// <summary>
	/// Parses a SharePoint URL and extracts the hostname, site name, and folder path.
	/// SharePoint URLs typically follow the pattern: https://{hostname}/sites/{site-name}/{folder-path}
	/// </summary>
	/// <param name="url">The SharePoint URL to parse</param>
	/// <param name="siteHostname">Output: The hostname part of the URL</param>
	/// <param name="siteName">Output: The site name part of the URL</param>
	/// <param name="folderPath">Output: The folder path after the site name and the document library</param>
	/// <returns>True if the URL was successfully parsed, false otherwise</returns>
	public static bool ParseSharepointUrl(this string url, out string siteHostname, out string siteName, out string folderPath)
	{
		// The outputs are cleared first, so every false result leaves them empty.
		siteHostname = string.Empty;
		siteName = string.Empty;
		folderPath = string.Empty;

		if (string.IsNullOrWhiteSpace(url))
			return false;

		try
		{
			// Parse the URL
			var uri = new Uri(url);
			// The Uri constructor throws on relative or malformed URLs, and the catch turns that
			// into false.
			siteHostname = uri.Host;

            // Get the path segments (automatically decoded by Uri class)
            var segments = uri.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
			
			// Expected pattern: /sites/{site-name}/{folder-path...}
            if (segments.Length >= 2 && segments[0].Equals("sites", StringComparison.OrdinalIgnoreCase))
            {
                siteName = segments[1];
                
                // Combine remaining segments into folder path
                if (segments.Length > 2)
                {
                    folderPath = string.Join("/", segments.Skip(3)); //Skip /sites, site-name, and shared documents component
                }

                return true;
            }
			else //the /sites component is missing sometimes, use default path
			{
				// Without a "sites" segment, the site name stays empty and only the first segment
				// is dropped, e.g. /Docs/A gives A. Any absolute URL reaches this branch and
				// returns true.
				folderPath = string.Join("/", segments.Skip(1)); //Skip Shared documents component
                return true;
			}
		}
		catch
		{
			return false;
		}
	}

	public static string SanitizeForBlobTag(this string value)
	{
		if (string.IsNullOrWhiteSpace(value))
			return string.Empty;

		// FormD splits accented letters into a base letter and a mark, so "é" becomes "e". Other
		// characters outside the allowed set are dropped, not replaced, e.g. "Café #1" becomes
		// "Cafe 1".
		var normalized = value.Normalize(NormalizationForm.FormD);
		var sb = new StringBuilder(normalized.Length);
		foreach (var c in normalized)
		{
			// Drop diacritic marks left over after decomposition
			if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
				continue;

			if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || " +-./:=_".Contains(c))
				sb.Append(c);
		}

		return sb.ToString();
	}
}
