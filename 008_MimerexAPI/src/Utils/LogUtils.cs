/*
 * Helpers for building log entries as name/value pairs. They fetch an NLog logger named after a
 * type's full name and append bool or string properties, with nullable bools shown as Allow, Deny
 * or Not set.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace Mimerex.API.Utils
{
    static class LogUtils
    {
        public static ILogger GetLoggerForClass(Type classType)
        {
            return LogManager.GetLogger(classType.FullName);
        }

        /// <summary>
        /// Pokud hodnota není null, tak ji zapíše do logu
        /// </summary>
        public static void AppendIfHasValue(string propertyName, bool? value, List<KeyValuePair<string,string>> properties)
        {
            // Stored as text, so ("Read", true) adds ("Read", "Allow").
            if (value != null)	//NULL neřešíme v rámci logu
                properties.Add(new KeyValuePair<string, string>(propertyName, BoolToAllowDenyNotSet(value)));
        }

        /// <summary>
        /// Zapíše do logu jen pokud se liší hodnota původní s novou
        /// </summary>
        public static void AppendIfDifferent(string propertyName, bool? origValue, bool? newValue, List<KeyValuePair<string,string>> properties)
        {
            // A change adds two entries: AppendIfDifferent("Read", true, null, list) adds ("Read
            // (original)", "Allow") and ("Read (new)", "Not set"). Equal values, including two
            // nulls, add nothing.
            if (origValue != newValue)
            {
                properties.Add(new KeyValuePair<string,string>(propertyName + " (original)", BoolToAllowDenyNotSet(origValue)));
                properties.Add(new KeyValuePair<string, string>(propertyName + " (new)", BoolToAllowDenyNotSet(newValue)));
            }
        }

        public static void AppendIfDifferent(string propertyName, string origValue, string newValue, List<KeyValuePair<string, string>> properties) {
            // Uses ordinal string equality, so a change in case alone is logged; values are stored
            // as given, null included.
            if (origValue != newValue) {
                properties.Add(new KeyValuePair<string, string>(propertyName + " (original)", origValue));
                properties.Add(new KeyValuePair<string, string>(propertyName + " (new)", newValue));
            }
        }

        public static string BoolToAllowDenyNotSet(bool? value)
        {
            if (value != null)
                return (bool)value ? "Allow" : "Deny";
            return "Not set";
        }

        public static string BoolToAllowDeny(bool value)
        {
            return value ? "Allow" : "Deny";
        }

        public static string BoolToYesNoNotSet(bool? value)
        {
            if (value != null)
                return (bool)value ? "Yes" : "No";
            return "Not set";
        }

        public static string StringToStringOrNotSet(string value)
        {
            // Null and empty both map to "Not set".
            if (!string.IsNullOrEmpty(value))
                return value;
            return "Not set";
        }
    }
}
