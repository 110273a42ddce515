/*
 * Exposes grid query tuning flags that are parsed from a JSON string held in a database property.
 * Every flag getter goes through GetCachedSettings under one lock. It rereads the property string
 * on each call and parses it again only when the text has changed since the previous call. An
 * empty string or JSON that fails to parse yields an object with all flags false.
 */
using Mimerex.API.Common;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public class OptimizeSettings
    {
        private static OptimizeSettingsData? _cachedSettings = null;
        private static string _previousJson = string.Empty;
        private static readonly object _lock = new();

        public static bool Enabled => GetCachedSettings().Enabled;
        public static bool MatchValuesWithoutCollation => GetCachedSettings().MatchValuesWithoutCollation;
        public static bool SkipRightsIfPossible => GetCachedSettings().SkipRightsIfPossible;
        public static bool AddInnerConditions => GetCachedSettings().AddInnerConditions;
        public static bool UseInnerJoinForNotNullConditions => GetCachedSettings().UseInnerJoinForNotNullConditions;
        public static bool SkipTotalCount => GetCachedSettings().SkipTotalCount;
        public static bool SkipUnreadCount => GetCachedSettings().SkipUnreadCount;
        public static bool MeasureTime => GetCachedSettings().MeasureTime;

        /// <summary>
        /// The comparison is an ordinal string check, so any textual change to the JSON triggers a
        /// reparse, even a whitespace-only change.
        /// </summary>
        private static OptimizeSettingsData GetCachedSettings()
        {
            lock (_lock)
            {
                string currentJson = DbProperty.WebApp_TicketsGrid_OptimizeSettings;
                if (_previousJson != currentJson)
                {
                    _cachedSettings = null;
                    _previousJson = DbProperty.WebApp_TicketsGrid_OptimizeSettings;
                }

                if (_cachedSettings != null)
                    return _cachedSettings;
                try
                {
                    // Properties that are missing from the JSON keep their false defaults, so
                    // {"Enabled":true} turns on only Enabled.
                    _cachedSettings = string.IsNullOrEmpty(currentJson) ? new OptimizeSettingsData() : JsonConvert.DeserializeObject<OptimizeSettingsData>(currentJson);
                }
                catch
                {
                    _cachedSettings = new OptimizeSettingsData();
                }

                return _cachedSettings;
            }
        }

        /// <summary>
        /// All flags default to false, and these defaults are what callers see when the setting is
        /// empty or cannot be parsed.
        /// </summary>
        private class OptimizeSettingsData
        {
            public bool Enabled { get; set; } = false;
            public bool MatchValuesWithoutCollation { get; set; } = false;
            public bool SkipRightsIfPossible { get; set; } = false;
            public bool AddInnerConditions { get; set; } = false;
            public bool UseInnerJoinForNotNullConditions { get; set; } = false;
            public bool SkipTotalCount { get; set; } = false;
            public bool SkipUnreadCount { get; set; } = false;
            public bool MeasureTime { get; set; } = false;
        }
    }
}
