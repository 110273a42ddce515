/*
 * Converts custom column values between their stored form and the API's string form, using a map
 * from column name to column type. It also rekeys custom item dictionaries to canonical column
 * names and fills in their localized titles. DateTime values are treated as UTC: "datetime"
 * columns are shown as ISO 8601 in the user's time zone, and "date" columns as plain yyyy-MM-dd.
 * FromString parses such strings back. The PrepareCustomColumns overloads change records in place
 * and return the same sequence.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static class CustomItemHelper
    {
        /// <summary>
        /// Non-DateTime values fall through to value.ToString(). With an empty schema, every
        /// DateTime is treated as a datetime column. With a non-empty schema, a DateTime column
        /// that is missing from it or typed other than datetime or date throws.
        /// </summary>
        public static string ToString(object value, string columnName, TimeZoneInfo currentPersonTimezone, IReadOnlyDictionary<string, string> customSchema)
        {
            if (value == null)
            {
                return null;
            }

            if (value.GetType() == typeof(DateTime))
            {
                if (customSchema.Count != 0)
                {
                    // A column missing from the map leaves columnType null. It then matches
                    // neither branch and reaches the throw.
                    customSchema.TryGetValue(columnName, out string columnType);
                    if (columnType == "datetime")
                    {
                        var specifiedDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                        var offset = new DateTimeOffset(specifiedDate, TimeSpan.Zero);
                        // For example, a stored 12:00 shown to a user at UTC+2 becomes 14:00 with
                        // a "+02:00" offset in the "o" format.
                        var userTime = TimeZoneInfo.ConvertTime(offset, currentPersonTimezone);
                        return userTime.ToString("o");
                    }
                    if (columnType == "date")
                    {
                        // No time zone conversion here. The stored calendar day is shown as is.
                        return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    throw new Exception("Incorrect parsing of Datetime type.");
                }

                {
                    // Reached only when the schema is empty.
                    var specifiedDate = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);

                    {
                        var offset = new DateTimeOffset(specifiedDate, TimeSpan.Zero);
                        var userTime = TimeZoneInfo.ConvertTime(offset, currentPersonTimezone);
                        return userTime.ToString("o");
                    }
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Unlike ToString, this reads the schema through the indexer, so the column must be
        /// present in the map. Non-string values, strings in other column types and strings that
        /// fail to parse are returned unchanged.
        /// </summary>
        public static object FromString(object value, string columnName, IReadOnlyDictionary<string, string> customSchema)
        {
            if (value == null)
            {
                return null;
            }

            if (value is string strValue)
            {
                if (customSchema[columnName] == "datetime")
                {
                    if (DateTimeOffset.TryParse(strValue, out var dateTime))
                    {
                        // An offset in the string is honored. For example, 14:00+02:00 is stored
                        // as 12:00 UTC.
                        return dateTime.UtcDateTime;
                    }
                }
                else if (customSchema[columnName] == "date")
                {
                    if (DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateOnly))
                    {
                        // Drops any time part and clears the Kind, so a date is not shifted by a
                        // later time zone conversion.
                        var fixedKindDateOnly = DateTime.SpecifyKind(dateOnly.Date, DateTimeKind.Unspecified);
                        return fixedKindDateOnly;
                    }
                }

                return value;
            }

            return value;
        }

        /// <summary>
        /// Wraps every value in a CustomItem holding its display string. Each key keeps its
        /// incoming name.
        /// </summary>
        public static IDictionary<string, object> ToCustomItems(this IEnumerable<KeyValuePair<string, object>> customItems, TimeZoneInfo userTimeZone, IReadOnlyDictionary<string, string> customSchema)
        {

            return customItems.ToDictionary(
            i => i.Key,
            i => (object)new CustomItem
            {
                Value = ToString(i.Value, i.Key, userTimeZone, customSchema)
            }
            );
        }

        public static IEnumerable<T> PrepareCustomColumns<T>(this IEnumerable<T> results, IEnumerable<vColumnLoc> columns) where T : ICustomItemEntity
        {
            foreach (var record in results)
            {
                if (record.CustomItems != null)
                {
                    // PrepareRecord has already replaced the dictionary on the record, so this
                    // assignment writes back the same instance.
                    record.CustomItems.CustomItems = PrepareRecord(record, columns).CustomItems.CustomItems;
                }
            }

            return results;
        }

        public static IEnumerable<QueryResult<T>> PrepareCustomColumns<T>(this IEnumerable<QueryResult<T>> results, IEnumerable<vColumnLoc> columns) where T : ICustomItemEntity
        {
            foreach (var result in results)
            {
                if (result.Result?.CustomItems != null)
                {
                    result.Result.CustomItems.CustomItems =
                        PrepareRecord(result.Result, columns).CustomItems.CustomItems;
                }
            }

            return results;
        }

        private static T PrepareRecord<T>(T record, IEnumerable<vColumnLoc> columns) where T : ICustomItemEntity
        {
            if (record.CustomItems == null)
            {
                return record;
            }

            // Matching is case-insensitive. A known key is renamed to the column's sColumn
            // spelling and gets its LocalizedTitle. An unknown key keeps its name and gets a null
            // Name. Two keys that differ only in case collapse to the same name, and ToDictionary
            // then throws. Values must be CustomItem instances, as ToCustomItems produces, or the
            // cast fails.
            record.CustomItems.CustomItems = record.CustomItems.CustomItems.ToDictionary(
                i => GetByName(i.Key, columns)?.sColumn ?? i.Key,
                i =>
                {
                    ((CustomItem)i.Value).Name = GetByName(i.Key, columns)?.LocalizedTitle;
                    return i.Value;
                }
            );

            return record;
        }

        private static vColumnLoc GetByName(string name, IEnumerable<vColumnLoc> columns)
        {
            // Null entries are skipped, and the first case-insensitive match wins.
            return columns.FirstOrDefault((c) => c?.sColumn.ToLower() == name.ToLower());
        }

        public static IReadOnlyDictionary<string, string> GetColumnTypeMap(IColumnRepository columnRepository, string custTableName, int localeId, bool integrationFilter = true)
        {
            var allColumns = columnRepository.GetAll(localeId, custTableName, integrationFilter);
            return GetColumnTypeMap(allColumns);
        }

        public static IReadOnlyDictionary<string, string> GetColumnTypeMap(IEnumerable<vColumnLoc> allColumns)
        {
            // Lookups in the returned map ignore case. A duplicate sColumn throws while the
            // dictionary is built.
            return allColumns.ToDictionary(c => c.sColumn,
                                           c => c.Type,
                                           StringComparer.OrdinalIgnoreCase);
        }
    }
}
