/*
 * Converts raw CSV text into typed values by an integer data kind: 1 string, 2 date, 3 number, 4
 * int kept as text. ConvertFromCsv does the conversion using the date format from
 * ImportCsvSettingsInternal, while KindTypeDbTypeMap and DbTypeFromKindType give the DbType stored
 * for a kind.
 */
using Mimerex.API.AM.Model.CsvImport;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Mimerex.API.Utils
{
    public static class CsvHelpers
    {
        /// <summary>
        /// Text values longer than this are cut to their first 255 characters.
        /// </summary>
        public static readonly int maxPropTxtValueLen = 255;

        public static readonly Dictionary<int, DbType> KindTypeDbTypeMap = new()
        {
            { 1, DbType.String },
            { 2, DbType.DateTime },
            { 3, DbType.Double },
            { 4, DbType.Int32 }
        };

        /// <summary>
        /// Returns null for an empty date or number and for any kind outside 1 to 4. For kinds 2
        /// and 3 the error text is set before parsing and stays set even when parsing succeeds; a
        /// bad value throws FormatException from the parse call.
        /// </summary>
        public static object ConvertFromCsv(string csvValue, int kindDataType, ImportCsvSettingsInternal settings, out string error)
        {
            object retObj = null;
            error = "";

            if (kindDataType == 2) //kindDataDateTime
            {
                error = error + "has wrong date format";
                if (csvValue != "")
                {
                    DateTime parsedDate;

                    if (settings.DateTimeFormat != null)
                    {
                        parsedDate = DateTime.ParseExact(csvValue, settings.DateTimeFormat, CultureInfo.InvariantCulture);
                    }
                    else // Try to automaticaly parse date (may not work as expected)
                    {
                        parsedDate = DateTime.Parse(csvValue);
                    }

                    // Dates before 1 January 1900 stand for an empty date and come back as null.
                    if (parsedDate < new DateTime(1900, 1, 1)) // NULL date
                        retObj = null;
                    else
                        retObj = parsedDate;
                }
            }
            else if (kindDataType == 3) //kindDataNumber
            {
                error = error + "does not have a numeric format";
                // LCID 1033 is en-US, whose decimal separator is '.'.
                CultureInfo cultureNumber = new CultureInfo(1033);
                if (csvValue != "")
                {
                    csvValue = csvValue.Replace(",", ".");
                    // With both replacements, "1 234,5" becomes "1234.5" and parses to 1234.5.
                    csvValue = csvValue.Replace(" ", ""); // Some systems support separating the thousand with a space, but for us that is a wrong number
                    retObj = Double.Parse(csvValue, cultureNumber);
                }
            }
            else if (kindDataType == 1 || kindDataType == 4) //kindDataString & kindDataInt => u stringu
            {
                retObj = csvValue;
                // Nahráváme jako string, max délka položky je v konfigurační konstantě
                if (csvValue.Length > maxPropTxtValueLen)
                {
                    retObj = csvValue.Substring(0, maxPropTxtValueLen);
                }
            }

            return retObj;
        }

        public static DbType DbTypeFromKindType(int kindDataType)
        {
            // Throws KeyNotFoundException for a kind not in the map.
            return KindTypeDbTypeMap[kindDataType];
        }
    }
}
