/*
 * Turns the value of the Update command-line parameter into a changed copy of the agent state.
 * PrepareAgentStateModel parses the batch text with ParseUpdatePairs, which relies on
 * StripMatchingQuotes and Unescape. It then applies each pair in order to a new AgentStateModel
 * built from the current one. REST API URL keys go to ApplyRestApiUrlUpdate, which rewrites
 * appsettings.json; all other keys go to ApplyUpdate, which validates values through TryParseBool
 * and TryParseProxyAuth and logs rejected ones in red. The caller gets the copy only when at least
 * one pair reported a change, otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mimerex.AgentService.Models;
using Mimerex.AgentService.Models.Options;
using Newtonsoft.Json;

namespace Mimerex.AgentService.Utils;

public static class CmdUpdate
{
    /// <summary>
    /// Returns null when the parameter is absent, its value is empty, no valid pair is parsed, or
    /// no pair changes anything. Pairs are applied in order, so a repeated key ends with its last
    /// value: "RestApiContactIntervalMinutes=5;RestApiContactIntervalMinutes=10" leaves 10.
    /// </summary>
    public static AgentStateModel? PrepareAgentStateModel(CmdLine cmdline, AgentStateModel? currentStateModelData)
    {
        if (cmdline[CmdParam.Update].IsPresent)
        {
            var jsonAgentStateData = cmdline[CmdParam.Update].Value;

            if (string.IsNullOrEmpty(jsonAgentStateData))
            {
                return null;
            }

            // Batch format: "KEY=VALUE;KEY=VALUE;..."
            // Separator is ';' (single). The same key may appear multiple times.
            // KEYs and VALUEs may contain ';' if escaped with a preceding '\'.
            // Matching single or double quotes around the value are stripped.
            var updatePairs = ParseUpdatePairs(jsonAgentStateData);
            if (updatePairs.Count == 0)
            {
                return null;
            }

            // Setters below work on this new model, and it is returned only when some pair
            // reported a change.
            var newStateModelData = new AgentStateModel(currentStateModelData);
            // Track whether anything was actually applied.
            bool anyChange = false;
            foreach (var (Key, Value) in updatePairs)
            {
                // Both the bare name and the section-qualified form "RestApi.RestApiUrl" are
                // matched ignoring case and handled by the settings-file update, so these keys
                // never reach ApplyUpdate.
                if (Key.Equals("RestApiUrl", StringComparison.OrdinalIgnoreCase)
                    || Key.Equals($"{RestApiOptions.RestApi}.{nameof(RestApiOptions.RestApiUrl)}",
                        StringComparison.OrdinalIgnoreCase))
                {
                    // The bool '|=' evaluates its right side every time, so every pair is still
                    // applied after the first change has set anyChange.
                    anyChange |= ApplyRestApiUrlUpdate(newStateModelData, Value);
                }
                else
                {
                    anyChange |= ApplyUpdate(newStateModelData, Key, Value);
                }
            }

            return anyChange ? newStateModelData : null;
        }

        return null;
    }

    /// <summary>
    /// Writes the URL into appsettings.json in the application base directory instead of into
    /// newData, and returns true only after the file has been rewritten. A missing file, blank
    /// file, blank value, null JSON root or an ordinally equal URL all return false; any exception
    /// is logged and also yields false.
    /// </summary>
    static bool ApplyRestApiUrlUpdate(AgentStateModel newData, string newValue)
    {
        try
        {
            var appSettingsPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            if (!File.Exists(appSettingsPath))
            {
                return false;
            }

            var json = File.ReadAllText(appSettingsPath);
            if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(newValue))
            {
                return false;
            }

            dynamic? root = JsonConvert.DeserializeObject<dynamic>(json);
            if (root == null)
            {
                return false;
            }

            var current = root.RestApi?.RestApiUrl.ToString();
            // The comparison uses newValue before trimming, while the stored value below is
            // trimmed.
            if (newValue.Equals(current, StringComparison.Ordinal))
            {
                return false;
            }

            root.RestApi.RestApiUrl = newValue.Trim();
            // The whole document is serialized again with indentation, so the file's original
            // layout is replaced.
            var updatedJson = JsonConvert.SerializeObject(root, Formatting.Indented);
            File.WriteAllText(appSettingsPath, updatedJson);
            return true;
        }
        catch (Exception ex)
        {
            LogHelper.WriteRedLine($"Error updating REST API url: {ex.Message}");
        }

        return false;
    }

    /// <summary>
    /// Splits a "KEY=VALUE;KEY=VALUE;..." content while honoring backslash escapes.
    /// Separator is the single semicolon character. Empty pairs are skipped.
    /// Matching quotes around a value are stripped.
    /// Semicolons inside KEYs/VALUEs must be escaped with a preceding '\'
    /// (e.g. "a\;b=c\;d" -> KEY "a;b", VALUE "c;d").
    /// </summary>
    static List<(string Key, string Value)> ParseUpdatePairs(string spec)
    {
        // Works in two passes: it first splits on unescaped ';', then splits each segment at its
        // first unescaped '='. Trace for "a\;b='x';;c=1": the segments are "a\;b='x'", "" and
        // "c=1"; the first gives key "a;b" and value "x", the empty one is skipped, and the last
        // gives ("c", "1").
        var result = new List<(string Key, string Value)>();

        // Split by ';' that is not preceded by a backslash.
        var segments = new List<string>();
        var sb = new System.Text.StringBuilder();
        bool esc = false;
        foreach (char c in spec)
        {
            if (esc)
            {
                // The backslash is kept together with the escaped character so that the '=' scan
                // below can skip an escaped '=' and Unescape can decide which escapes to expand.
                sb.Append('\\');
                sb.Append(c);
                esc = false;
            }
            else if (c == '\\') { esc = true; }
            else if (c == ';' && !esc) { segments.Add(sb.ToString()); sb.Clear(); }
            else { sb.Append(c); }
        }
        // Adds the remaining text as the last segment; a backslash at the very end of spec is not
        // added to any segment, because esc is still set with nothing appended.
        if (sb.Length > 0) { segments.Add(sb.ToString()); }

        // Split each segment at the first unescaped '='.
        foreach (string seg in segments)
        {
            string trimmed = seg.Trim();
            if (trimmed.Length == 0) { continue; }

            int idx = -1;
            esc = false;
            for (int i = 0; i < trimmed.Length; i++)
            {
                char c = trimmed[i];
                if (esc) { esc = false; }
                else if (c == '\\') { esc = true; }
                else if (c == '=' && !esc) { idx = i; break; }
            }

            // idx is 0 for a segment such as "=5", which has no key, and -1 when there is no
            // unescaped '='; both are dropped.
            if (idx <= 0) { continue; } // no '=' or empty key

            string key = trimmed.Substring(0, idx).Trim();
            // The value is everything after the first '=', so "k=a=b" yields the value "a=b".
            string value = trimmed.Substring(idx + 1);

            key = Unescape(key);
            // Quotes are stripped before unescaping, so escaped quotes survive as literal
            // characters: the value \"x\" does not start with a quote, is left unstripped, and
            // Unescape turns it into "x" with its quotes.
            value = StripMatchingQuotes(value);
            value = Unescape(value);

            result.Add((key, value));
        }

        return result;
    }

    /// <summary>
    /// Trims first, then removes a single pair of identical quote characters at both ends; a value
    /// like 'a" with mismatched ends, or a lone quote of length 1, is returned trimmed but
    /// otherwise unchanged.
    /// </summary>
    static string StripMatchingQuotes(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        value = value.Trim();
        if (value.Length >= 2 &&
            ((value[0] == '"' && value[^1] == '"') || (value[0] == '\'' && value[^1] == '\'')))
        {
            return value[1..^1];
        }

        return value;
    }

    /// <summary>
    /// Expands \; -> ';', \" -> '"' and \' -> '\''.
    /// Unknown escapes keep both characters (so a lone trailing '\' is preserved too).
    /// </summary>
    static string Unescape(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // For example, "c\;d" becomes "c;d", while "c\nd" stays as written, backslash and 'n' both
        // kept.
        var sb = new System.Text.StringBuilder(value.Length);
        bool esc = false;
        foreach (char c in value)
        {
            if (esc)
            {
                if (c == ';' || c == '"' || c == '\'') { sb.Append(c); }
                else { sb.Append('\\'); sb.Append(c); }
                esc = false;
            }
            else if (c == '\\') { esc = true; }
            else { sb.Append(c); }
        }

        // Trailing lone '\' stays as-is.
        if (esc) { sb.Append('\\'); }

        return sb.ToString();
    }

    /// <summary>
    /// Matches the trimmed key ignoring case, first against the root properties and then against
    /// "ProxySettings." or "Proxy." paths. Returns true only when the parsed value differs from the
    /// stored one (strings compared ordinally) and has been set. Unknown keys and unknown proxy
    /// fields return false without logging; values that fail to parse are logged and return false.
    /// </summary>
    static bool ApplyUpdate(AgentStateModel model, string key, string newValue)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return false;
        }

        key = key.Trim();

        // Root scalar properties.
        if (key.Equals(nameof(AgentStateModel.MimerexAgentDeviceId), StringComparison.OrdinalIgnoreCase))
        {
            if (!string.Equals(model.MimerexAgentDeviceId, newValue, StringComparison.Ordinal))
            {
                model.MimerexAgentDeviceId = newValue;
                return true;
            }

            return false;
        }

        if (key.Equals(nameof(AgentStateModel.AuthenticationCode), StringComparison.OrdinalIgnoreCase))
        {
            if (!string.Equals(model.AuthenticationCode, newValue, StringComparison.Ordinal))
            {
                model.AuthenticationCode = newValue;
                return true;
            }

            return false;
        }

        if (key.Equals(nameof(AgentStateModel.LastAutoUpdateDate), StringComparison.OrdinalIgnoreCase))
        {
            // Only the exact round-trip pattern is accepted, so a shorter form such as a date
            // without the seven fractional digits fails and is logged.
            var parsed = DateTimeOffset.TryParseExact(newValue,
                // "o" is Roundtrip ("O") standard DateTime format: '2008-06-15T21:15:07.0000000'.
                "o",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var date);
            if (parsed)
            {
                // DateTimeOffset.DateTime drops the offset and keeps the clock time as written, so
                // a value ending in +02:00 is stored with its hour unchanged, not converted.
                if (date.DateTime != model.LastAutoUpdateDate)
                {
                    model.LastAutoUpdateDate = date.DateTime;
                    return true;
                }
            }
            else
            {
                LogHelper.WriteRedLine($"{nameof(model.LastAutoUpdateDate)} - Date format not recognized.");
            }

            return false;
        }

        if (key.Equals(nameof(AgentStateModel.RestApiContactIntervalMinutes), StringComparison.OrdinalIgnoreCase))
        {
            var parsed = int.TryParse(newValue, out var minutes);
            // Zero, negative or non-numeric intervals are logged and rejected; a valid value equal
            // to the current one returns false without logging.
            if (parsed && minutes > 0)
            {
                if (minutes != model.RestApiContactIntervalMinutes)
                {
                    model.RestApiContactIntervalMinutes = minutes;
                    return true;
                }
            }
            else
            {
                LogHelper.WriteRedLine($"{nameof(model.RestApiContactIntervalMinutes)} - Error in parsed value.");
            }

            return false;
        }

        // Nested settings.
        // Addressed by a section-qualified path (e.g. "ProxySettings.Username" or "Proxy.Username").

        // ProxySettings.*
        if (key.StartsWith(nameof(AgentStateModel.ProxySettings) + ".", StringComparison.OrdinalIgnoreCase)
            || key.StartsWith("Proxy.", StringComparison.OrdinalIgnoreCase))
        {
            // Takes everything after the first dot, so "Proxy.Username" and
            // "ProxySettings.Username" both give "Username", while "Proxy.A.B" gives "A.B", which
            // matches no field.
            var fieldKey = key.Contains('.') ? key[(key.IndexOf('.') + 1)..] : key;
            if (fieldKey.Equals(nameof(ProxySettings.Enabled), StringComparison.OrdinalIgnoreCase))
            {
                if (TryParseBool(newValue, out var enabled))
                {
                    if (enabled != model.ProxySettings.Enabled)
                    {
                        model.ProxySettings.Enabled = enabled;
                        return true;
                    }
                }
                else
                {
                    LogHelper.WriteRedLine($"{nameof(AgentStateModel.ProxySettings)}.{nameof(model.ProxySettings.Enabled)} - Error in parsed value.");
                }

                return false;
            }
            else if (fieldKey.Equals(nameof(ProxySettings.ServerAddress), StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(model.ProxySettings.ServerAddress, newValue, StringComparison.Ordinal))
                {
                    model.ProxySettings.ServerAddress = newValue;
                    return true;
                }

                return false;
            }
            else if (fieldKey.Equals(nameof(ProxySettings.PortNumber), StringComparison.OrdinalIgnoreCase))
            {
                var parsed = int.TryParse(newValue, out var port);
                // Port 0 is accepted and no upper bound is checked; negative or non-numeric values
                // are logged and rejected.
                if (parsed && port >= 0)
                {
                    if (port != model.ProxySettings.PortNumber)
                    {
                        model.ProxySettings.PortNumber = port;
                        return true;
                    }
                }
                else
                {
                    LogHelper.WriteRedLine($"{nameof(AgentStateModel.ProxySettings)}.{nameof(model.ProxySettings.PortNumber)} - Error in parsed value.");
                }

                return false;
            }
            else if (fieldKey.Equals(nameof(ProxySettings.AuthenticationType), StringComparison.OrdinalIgnoreCase))
            {
                if (TryParseProxyAuth(newValue, out var auth))
                {
                    if (auth != model.ProxySettings.AuthenticationType)
                    {
                        model.ProxySettings.AuthenticationType = auth;
                        return true;
                    }
                }
                else
                {
                    LogHelper.WriteRedLine($"{nameof(AgentStateModel.ProxySettings)}.{nameof(model.ProxySettings.AuthenticationType)} - Error in parsed value.");
                }

                return false;
            }
            else if (fieldKey.Equals(nameof(ProxySettings.Username), StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(model.ProxySettings.Username, newValue, StringComparison.Ordinal))
                {
                    model.ProxySettings.Username = newValue;
                    return true;
                }

                return false;
            }
            else if (fieldKey.Equals(nameof(ProxySettings.Password), StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(model.ProxySettings.Password, newValue, StringComparison.Ordinal))
                {
                    model.ProxySettings.Password = newValue;
                    return true;
                }

                return false;
            }
            else if (fieldKey.Equals(nameof(ProxySettings.Domain), StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(model.ProxySettings.Domain, newValue, StringComparison.Ordinal))
                {
                    model.ProxySettings.Domain = newValue;
                    return true;
                }

                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts "true" or "false" in any case, the integers 0 and 1, and "yes" or "no" ignoring
    /// case; "2" or "-1" fail. Any failure leaves result false.
    /// </summary>
    static bool TryParseBool(string value, out bool result)
    {
        if (bool.TryParse(value, out result))
        {
            return true;
        }

        // Fall back to 1/0 and yes/no.
        if (int.TryParse(value, out var i))
        {
            if (i is > 1 or < 0)
            {
                return false;
            }

            result = i != 0;
            return true;
        }

        if (value.Equals("yes", StringComparison.OrdinalIgnoreCase))
        {
            result = true;
            return true;
        }

        if (value.Equals("no", StringComparison.OrdinalIgnoreCase))
        {
            result = false;
            return true;
        }

        result = false;
        return false;
    }

    /// <summary>
    /// Name matching ignores case. On failure auth is set to Anonymous and false is returned, so
    /// callers must check the return value before using auth.
    /// </summary>
    static bool TryParseProxyAuth(string value, out ProxyAuthenticationType auth)
    {
        // Enum names.
        if (Enum.TryParse(value, ignoreCase: true, out auth))
        {
            return true;
        }

        // Numeric fallback, limited to values defined by the enum.
        if (int.TryParse(value, out var i) && Enum.IsDefined(typeof(ProxyAuthenticationType), i))
        {
            auth = (ProxyAuthenticationType)i;
            return true;
        }

        auth = ProxyAuthenticationType.Anonymous;
        return false;
    }
}
