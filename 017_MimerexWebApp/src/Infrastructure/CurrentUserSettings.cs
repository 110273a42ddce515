/*
 * Reads and writes the current person's display settings as ProfileValue rows, matched by person
 * id and a prefixed value name, and ignores rows whose Backup flag is set. Each UserSetting<T>
 * field holds one name and one default. Its Value getter loads the row and turns StringValue or
 * IntValue back into T. Its setter updates the row, or inserts one when no row matched.
 * HasUserAnySettings caches whether the person has any row, and every write removes that cache
 * entry so the next call counts again.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System;
using System.Linq;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// The signed-in person's own display settings, each a ProfileValue row of that person
    /// (IntValue for numbers and switches, StringValue for texts). A setting never stored reads as
    /// its default.
    /// </summary>
    public static class CurrentUserSettings
    {
        /// <summary>
        /// The verbatim string keeps the backslashes literal, so "ShowGridLines" is stored as the
        /// name WebApp\UserSettings\ShowGridLines.
        /// </summary>
        private const string ValueNamePrefix = @"WebApp\UserSettings\";

        /// <summary>
        /// Bool settings are written to IntValue as 1 or 0. When there is no row, or its IntValue
        /// is null, they read as the default given here.
        /// </summary>
        public static readonly UserSetting<bool> AdminSectionShowedAsGrid = new("AdminSectionShowedAsGrid", false);
        public static readonly UserSetting<bool> AdminObjectTemplatesShowedAsGrid = new("AdminObjectTemplatesShowedAsGrid", false);
        public static readonly UserSetting<bool> AdminProcessesListOrDiagram = new("AdminProcessesListOrDiagram", false);
        public static readonly UserSetting<bool> AdminNavigationCollapsed = new("AdminNavigationCollapsed", false);
        public static readonly UserSetting<bool> SdNavigationCollapsed = new("SdNavigationCollapsed", false);
        public static readonly UserSetting<bool> ObjectsShowAsGrid = new("ObjectsShowAsGrid", false);
        public static readonly UserSetting<bool> SmallGridSize = new("SmallGridSize", false);
        public static readonly UserSetting<bool> ShowGridLines = new("ShowGridLines", false);
        public static readonly UserSetting<bool> ShowPageNames = new("ShowPageNames", false);
        public static readonly UserSetting<bool> TicketsDetailedTiles = new("TicketsDetailedTiles", false);
        public static readonly UserSetting<bool> DetailHorizontal = new("DetailHorizontal", false);
        public static readonly UserSetting<bool> ProductDetailHorizontal = new("ProductDetailHorizontal", false);
        public static readonly UserSetting<bool> TileViewsVisibility = new("TileViewsVisibility", true);
        public static readonly UserSetting<bool> FirstLoginSetupCompleted = new("FirstLoginSetupCompleted", false);

        /// <summary>
        /// 0 none, 1 the tickets concerning the person (as the grids read a missing value), 2 all.
        /// </summary>
        public static readonly UserSetting<int> TicketMarkBehavior = new("TicketMarkBehavior", 1);
        /// <summary>
        /// Int settings store the number unchanged in IntValue and read as 0 when it is missing.
        /// </summary>
        public static readonly UserSetting<int> ThemeColor = new("ThemeColor", 0);
        public static readonly UserSetting<int> ObjectRelationTabViewFormat = new("ObjectRelationTabViewFormat", 0);
        public static readonly UserSetting<int> AMLastCreatedObjectIn = new("AMLastCreatedObjectIn", 0);
        public static readonly UserSetting<int> ObjectLastMoveDestination = new("ObjectLastMoveDestination", 0);

        /// <summary>
        /// String settings live in StringValue. A missing row or a null StringValue reads as the
        /// default, so StartPage gives "portal" and the settings with a null default give null.
        /// </summary>
        public static readonly UserSetting<string> StartPage = new("StartPage", "portal");
        public static readonly UserSetting<string> ObjectRelationTypesShown = new("ObjectRelationTypesShown", null);
        public static readonly UserSetting<string> ObjectsLastSelected = new("ObjectsLastSelected", null);
        public static readonly UserSetting<string> NewFeaturesInfoLastVersion = new("NewFeaturesInfoLastVersion", null);
        public static readonly UserSetting<string> LastCustomItemCreatedType = new("LastCustomItemCreatedType", null);
        public static readonly UserSetting<string> TicketDetailGridWidth = new("TicketDetailGridWidth", null);
        public static readonly UserSetting<string> TicketDetailHeight = new("TicketDetailHeight", null);
        public static readonly UserSetting<string> TicketDetailTilesWidth = new("TicketDetailTilesWidth", null);
        public static readonly UserSetting<string> ObjectDetailGridWidth = new("ObjectDetailGridWidth", null);
        public static readonly UserSetting<string> ObjectDetailTreeWidth = new("ObjectDetailTreeWidth", null);
        public static readonly UserSetting<string> SoftwareDetailGridWidth = new("SoftwareDetailGridWidth", null);

        /// <summary>
        /// Whether the person has stored any setting (of this web app or any other), cached per
        /// person until a setting is written or a backup restored.
        /// </summary>
        public static bool HasUserAnySettings()
        {
            // The count covers every ValueName of the person, not only the prefixed ones. The
            // cached answer is recomputed only after the setter removes the entry.
            return CacheUtil.GetOrCreateCachedItem(CacheIdUtils.HasUserAnySettings(), () =>
            {
                using (var scope = ConnectionScope.Get())
                {
                    // Any count above zero is true, so a single stored row is enough.
                    return scope.Connection.ExecuteScalar<int>(
                        "select count(*) from ProfileValue where PersonId = @personId and [Backup] = 0",
                        new { personId = PersonPrincipal.CurrentPersonId }, scope.Transaction) > 0;
                }
            });
        }

        public class UserSetting<T>
        {
            /// <summary>
            /// Holds the full stored name with ValueNamePrefix already applied.
            /// </summary>
            private readonly string _valueName;
            private readonly T _defaultValue;

            public UserSetting(string name, T defaultValue)
            {
                _valueName = ValueNamePrefix + name;
                _defaultValue = defaultValue;
            }

            public T Value
            {
                get
                {
                    using (var scope = ConnectionScope.Get())
                    {
                        // FirstOrDefault on a value tuple gives (null, null) when no row matches,
                        // so both branches below fall back to the default. If several rows match,
                        // the first one returned is used.
                        var row = scope.Connection.Query<(string StringValue, int? IntValue)>(
                            "select StringValue, IntValue from ProfileValue where PersonId = @personId and ValueName = @name and [Backup] = 0",
                            new { personId = PersonPrincipal.CurrentPersonId, name = _valueName }, scope.Transaction).FirstOrDefault();

                        // The casts go through object because a generic T cannot be converted to
                        // or from string, int or bool directly.
                        if (typeof(T) == typeof(string))
                        {
                            // A string setting looks only at StringValue, whatever IntValue holds.
                            return row.StringValue == null ? _defaultValue : (T)(object)row.StringValue;
                        }
                        if (row.IntValue == null)
                        {
                            return _defaultValue;
                        }
                        // Any nonzero number reads as true for a bool, so a stored 2 gives true
                        // and only 0 gives false.
                        return typeof(T) == typeof(bool) ? (T)(object)(row.IntValue.Value != 0) : (T)(object)row.IntValue.Value;
                    }
                }
                set
                {
                    // Only one column gets a value: a string leaves intValue null, and a bool or
                    // int leaves stringValue null. The update therefore also clears the other
                    // column.
                    string stringValue = typeof(T) == typeof(string) ? (string)(object)value : null;
                    // For a bool, true becomes 1 and false becomes 0. An int is stored as it is.
                    int? intValue = typeof(T) == typeof(bool) ? ((bool)(object)value ? 1 : 0)
                        : typeof(T) == typeof(int) ? (int)(object)value
                        : null;

                    using (var scope = ConnectionScope.Get())
                    {
                        var parameters = new { personId = PersonPrincipal.CurrentPersonId, name = _valueName, stringValue, intValue };
                        // The update runs first, and the insert runs only when no row changed.
                        // Both statements run on the scope's connection and transaction.
                        int updated = scope.Connection.Execute(
                            "update ProfileValue set StringValue = @stringValue, IntValue = @intValue where PersonId = @personId and ValueName = @name and [Backup] = 0",
                            parameters, scope.Transaction);
                        // An update count of 0 means the person has no row for this name yet.
                        if (updated == 0)
                        {
                            scope.Connection.Execute(
                                "insert into ProfileValue (StringValue, IntValue, PersonId, ValueName, [Backup]) values (@stringValue, @intValue, @personId, @name, 0)",
                                parameters, scope.Transaction);
                        }
                    }

                    // Removing the entry after the write means a person's first stored setting
                    // makes the next HasUserAnySettings call count again and return true.
                    CacheUtil.RemoveItem(CacheIdUtils.HasUserAnySettings());
                }
            }
        }
    }
}
