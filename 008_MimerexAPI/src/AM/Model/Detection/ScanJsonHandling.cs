/*
 * Turns a gzip-compressed scan JSON stream into a ScanInfo, and offers the lookups that read the
 * loose dictionaries this produces. LoadInfo decompresses and deserializes the stream into
 * ScanJsonModel and copies header fields into ScanInfo. For a hardware scan it reshapes the
 * hardware section, and for a software scan the software section, into lists of case-insensitive
 * dictionaries with PascalCased keys. The model is stored on ScanInfo.JsonModel.
 * ExtractRegistryValues, ExtractDetectionFiles and ExtractFileVersionInfo consume exactly those
 * shapes, while GetValue and GetDictionaryValue convert single values through a culture-invariant
 * string form.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NLog;
using System.Linq;
using System.Runtime.Serialization;


namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// Stateless static helpers; LoadInfo builds the dictionary shapes that the other methods expect,
/// so a change to one side must be matched on the other.
/// </summary>
public class ScanJsonHelper
{
    /// <summary>
    /// The stream must hold gzip data. Any failure while decompressing or deserializing surfaces as
    /// JsonDecompressOperationFailed, but an unknown scan type throws NotSupportedException outside
    /// that wrapper.
    /// </summary>
    internal static ScanInfo LoadInfo(Stream stream)
    {
        ScanJsonModel scanJson = new();

        try
        {
            using Stream gzipStream = GZipUtil.Decompress(stream);
            using StreamReader streamReader = new(gzipStream);
            using JsonTextReader jsonReader = new(streamReader);

            // With ScanJsonModel marked DataContract, only DataMember properties are read from the
            // JSON, so the derived lists below stay at their empty defaults until this method
            // fills them.
            JsonSerializer serializer = new() { ContractResolver = new DefaultContractResolver() };
            // A JSON body of null deserializes to null; throwing here routes that case into the
            // same wrapped exception as a decompression or parse error.
            scanJson = serializer.Deserialize<ScanJsonModel>(jsonReader)
                ?? throw new Exception();
        }
        catch (Exception ex)
        {
            throw new JsonDecompressOperationFailed(
                "Error while loading scan JSON data.", ex);
        }

        // Win32ComputerSystemExists starts true and is recomputed only for hardware scans, so
        // software scans always report true.
        ScanInfo scanInfo = new()
        {
            ScanDataType = Detection.ScanDataType.Json,
            Win32ComputerSystemExists = true,
            ComputerName = scanJson.ComputerInfo.Hostname,
            DnsDomain = scanJson.ComputerInfo.DnsDomain,
            ScanId = scanJson.ComputerInfo.ScanId,
            CreatedDate = scanJson.ScanInfo.Date.ToLocalTime(),
            ScanType = scanJson.ScanInfo.Type switch
            {
                object when scanJson.ScanInfo.Type == "Hw" => Detection.Kind.Hardware,
                object when scanJson.ScanInfo.Type == "Sw" => Detection.Kind.Software,
                _ => throw new NotSupportedException($"Scan type {scanJson.ScanInfo.Type} is not supported."),
            },
            AgentData= scanJson.ComputerInfo,
        };

        if (scanInfo.ScanType == Detection.Kind.Hardware)
        {
            // The hardware values came from deserializing into object, so a JSON array arrives as
            // a JArray. Any other shape, or a missing key, is treated as having no
            // Win32_ComputerSystem class.
            if (scanJson.Hardware.TryGetValue("wmiClasses", out var hwWmiClassesObj) && hwWmiClassesObj is JArray hwWmiClassesArray)
            {
                var normalized = hwWmiClassesArray
                    .Select(item =>
                    {
                        // An element that is not an object makes ToObject throw, while a JSON null
                        // element yields null and is filtered out below.
                        var itemDict = item.ToObject<Dictionary<string, object>>();
                        if (itemDict == null)
                            return null;

                        var resultDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        foreach (var kv in itemDict)
                        {
                            // Array values are flattened so each property holds one scalar; for
                            // example ["a","b"] becomes "a;b".
                            resultDict[kv.Key.ToPascalCase()] = (kv.Value is JArray arr)
                                ? string.Join(";", arr.Select(value => value.ToString()))
                                : kv.Value;
                        }

                        return resultDict;
                    })
                    .Where(dict => dict != null) // protect against null in lists
                    .ToList();

                // Takes the first class whose __class value is Win32_ComputerSystem, matching the
                // key case-insensitively. If that class appears more than once, later entries are
                // ignored.
                var win32ComputerSystem = normalized!.FirstOrDefault(wmiClass =>
                    wmiClass!.TryGetValue("__class", out var cls) && cls?.ToString() == "Win32_ComputerSystem");

                scanInfo.Win32ComputerSystemExists = win32ComputerSystem != null;

                if (scanInfo.Win32ComputerSystemExists && !string.IsNullOrWhiteSpace(scanInfo.DnsDomain))
                {
                    // Because the dictionary ignores case, an existing DnsDomain key counts as
                    // present and is left untouched; only a missing key is filled from the
                    // computer info.
                    if (!win32ComputerSystem!.ContainsKey("dnsDomain"))
                        win32ComputerSystem["dnsDomain"] = scanInfo.DnsDomain;
                }
                // Replacing the list happens only when wmiClasses was an array, so otherwise
                // HwWmiClassesData keeps its empty default.
                scanJson.HwWmiClassesData = normalized!;
            }
            else
            {
                scanInfo.Win32ComputerSystemExists = false;
            }

            // Hardware Wmi Relations
            if (scanJson.Hardware.TryGetValue("wmiRelations", out var hwWmiRelationsObj) && hwWmiRelationsObj is JArray hwWmiRelationsArray)
            {
                // Relations are deserialized as string-to-string maps, so no array flattening is
                // applied here, unlike the classes above.
                scanJson.HwWmiRelationsData = hwWmiRelationsArray
                    .Select(item =>
                    {
                        var itemDict = item.ToObject<Dictionary<string, string>>();
                        if (itemDict == null)
                            return null;

                        var resultDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var kv in itemDict)
                            resultDict[kv.Key.ToPascalCase()] = kv.Value;

                        return resultDict;
                    })
                    .Where(dict => dict != null) // protect against null in lists
                    .ToList()!;
            }
        }

        // Software
        if (scanInfo.ScanType == Detection.Kind.Software)
        {
            // The include and exclude filters default to empty strings, so later code never sees
            // null for them.
            scanInfo.IsFullSwScan = scanJson.ScanInfo.IsFullSwScan;
            scanInfo.SwInclude = scanJson.ScanInfo.SwInclude ?? string.Empty;
            scanInfo.SwExclude = scanJson.ScanInfo.SwExclude ?? string.Empty;

            // OS Version info
            if (scanJson.Software.TryGetValue("osVersionInfoEx", out var osVersionInfoExObj))
            {
                // The value is a JToken, so ToString yields its JSON text, which is then
                // deserialized again into OsVersionInfo. A missing key leaves OsVersionInfo null.
                string rawJson = osVersionInfoExObj.ToString()!;
                scanJson.OsVersionInfo = JsonConvert.DeserializeObject<OsVersionInfo>(rawJson);
            }

            // Software Registry data
            if (scanJson.Software.TryGetValue("registryList", out var registryListObj) && registryListObj is JArray registryListArray)
            {
                // Each registry entry becomes Type as int, Path as string and Values as a
                // case-insensitive JToken map. Array values are joined with semicolons, and Values
                // is null when the JSON values field is not an object.
                scanJson.SwRegistryData = registryListArray
                    .Select(item =>
                    {
                        if (item is not JObject obj)
                            return null;

                        var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["Type"] = obj["type"].ToObject<int>(),
                            ["Path"] = obj["path"]!.ToString(),
                            ["Values"] = (obj["values"] is JObject valuesObj)
                                ? valuesObj.Properties().ToDictionary(
                                    prop => prop.Name.ToPascalCase(),
                                    prop => (prop.Value is JArray arr)
                                        ? (JToken)string.Join(";", arr.Select(value => value.ToString()))
                                        : prop.Value,
                                    StringComparer.OrdinalIgnoreCase)
                                : null
                        };

                        return dict;
                    })
                    .Where(dict => dict != null)
                    .ToList()!;
            }

            // Software Files data
            if (scanJson.Software.TryGetValue("fileList", out var fileListObj) && fileListObj is JArray fileListArray)
            {
                // Each folder becomes a dictionary with Path and Files. Files is a list of
                // case-insensitive dictionaries, or null when the files field is absent.
                scanJson.SwFilesData = fileListArray
                    .Select(item =>
                    {
                        if (item is not JObject obj)
                            return null;

                        string? path = obj["path"]?.ToString();

                        // Deserialize the "files" list to Dictionary<string, object>
                        var filesList = obj["files"]?
                            .ToObject<List<Dictionary<string, object>>>()?
                            .Select(dict => new Dictionary<string, object>(dict, StringComparer.OrdinalIgnoreCase))
                            .ToList();

                        var resultDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "Path", path },
                            { "Files", filesList }
                        };

                        return resultDict;
                    })
                    .Where(dict => dict != null)
                    .ToList()!;
            }
        }

        scanInfo.JsonModel = scanJson;
        return scanInfo;
    }

    /// <summary>
    /// Returns null for a missing key, a null value or an empty string form, so callers see a
    /// single "no value" case. Any other value is returned as its invariant string.
    /// </summary>
    internal static string? GetDictionaryValue(Dictionary<string, object> dictionary, string key)
    {
        if (dictionary.TryGetValue(key, out var value) && value is not null)
        {
            string? invariantValue = GetInvariantString(value);

            if (string.IsNullOrEmpty(invariantValue))
                return null;

            return invariantValue;
        }

        return null;
    }

    /// <summary>
    /// The defaultValue is returned when the key is missing, the value is null, parsing fails, or T
    /// is a type not handled below. Integers are parsed with the current culture, while float and
    /// double are parsed with the invariant culture, matching the invariant form GetInvariantString
    /// writes.
    /// </summary>
    internal static T? GetValue<T>(Dictionary<string, object> data, string key, T? defaultValue = default)
    {
        // Every parse goes through the invariant string form, so a stored bool or number is read
        // back the same way it was written.
        if (data.TryGetValue(key, out var value) && value != null)
        {
            string? invariantString = GetInvariantString(value);

            try
            {
                // DateTime? is checked separately and treats strings without an offset as local.
                // The value is boxed as DateTime and unboxes into the nullable T.
                if (typeof(T) == typeof(DateTime?))
                {
                    if (DateTime.TryParse(invariantString, null, System.Globalization.DateTimeStyles.AssumeLocal, out var resultDate))
                        return (T)(object)resultDate;
                }
                if (typeof(T) == typeof(DateTime))
                {
                    if (DateTime.TryParse(invariantString, out var resultDate))
                        return (T)(object)resultDate;
                }
                if (typeof(T) == typeof(uint))
                {
                    if (uint.TryParse(invariantString, out var resultUint))
                        return (T)(object)resultUint;
                }
                if (typeof(T) == typeof(int))
                {
                    if (int.TryParse(invariantString, out var resultInt))
                        return (T)(object)resultInt;
                }
                if (typeof(T) == typeof(short))
                {
                    if (short.TryParse(invariantString, out var resultShort))
                        return (T)(object)resultShort;
                }
                if (typeof(T) == typeof(float))
                {
                    // AllowThousands accepts grouped input; for example "1,234.5" parses to
                    // 1234.5.
                    if (float.TryParse(invariantString, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var resultFloat))
                        return (T)(object)resultFloat;
                }
                if (typeof(T) == typeof(double))
                {
                    if (double.TryParse(invariantString, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var resultDouble))
                        return (T)(object)resultDouble;
                }
                // For string, an empty invariant string is returned as is, unlike
                // GetDictionaryValue, which maps it to null.
                if (typeof(T) == typeof(string))
                    return (T)(object)invariantString!;

                if (typeof(T) == typeof(bool))
                {
                    if (bool.TryParse(invariantString, out var result))
                        return (T)(object)result;
                }
            }
            catch { }
        }
        return defaultValue;
    }

    /// <summary>
    /// DateTime values use the round-trip "o" pattern and bools use lowercase, so the TryParse
    /// calls in GetValue accept them. Everything else goes through Convert.ToString with the
    /// invariant culture.
    /// </summary>
    private static string? GetInvariantString(object value)
    {
        return value switch
        {
            DateTime dt => dt.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
            DateTimeOffset dto => dto.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
            bool b => b.ToString().ToLowerInvariant(),
            _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// Expands one registry entry from LoadInfo into one dictionary per named value, each copying
    /// Type and Path and adding Name and Value. A null input, or missing or null Values, yields an
    /// empty list.
    /// </summary>
    internal static List<Dictionary<string, object>> ExtractRegistryValues(Dictionary<string, object> dictData)
    {
        List<Dictionary<string, object>> registryValues = [];
        // Entries with an empty name are skipped. The indexer on Type and Path assumes both keys
        // exist, which holds for entries built by LoadInfo.
        void AddEntry(string name, object? value)
        {
            if (string.IsNullOrEmpty(name))
                return;

            var entry = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["Type"] = dictData["Type"],
                ["Path"] = dictData["Path"],
                ["Name"] = name.ToPascalCase(),
                ["Value"] = value
            };
            registryValues.Add(entry);
        }

        if (dictData == null)
            return registryValues;

        if (!dictData.TryGetValue("Values", out var valuesObj) || valuesObj is null)
            return registryValues;

        switch (valuesObj)
        {
            // LoadInfo stores Values as a JToken map, so this is the case that normally matches. A
            // map of any other value type falls through both cases and adds nothing.
            case IDictionary<string, JToken> jDict:
                foreach (var kv in jDict)
                    AddEntry(kv.Key, kv.Value); // let downstream conversion handle JToken
                break;

            case IDictionary<string, object?> oDict:
                foreach (var kv in oDict)
                    AddEntry(kv.Key, kv.Value);
                break;
        }

        return registryValues;
    }

    /// <summary>
    /// Only a Files value of exactly List&lt;Dictionary&lt;string, object&gt;&gt; is read; a null
    /// or differently typed value yields an empty list. Null file entries are skipped, and
    /// folderPath is passed to each DetectionFile.
    /// </summary>
    internal static List<DetectionFile> ExtractDetectionFiles(Dictionary<string, object> folder, string folderPath)
    {
        List<DetectionFile> detectionFiles = [];
        if (folder.TryGetValue("Files", out object? filesObj))
        {
            if (filesObj is List<Dictionary<string, object>> fileList)
            {
                foreach (var fileDict in fileList)
                {
                    if (fileDict != null)
                        detectionFiles.Add(new DetectionFile(fileDict, folderPath));
                }
            }
        }
        return detectionFiles;
    }

    /// <summary>
    /// File dictionaries from LoadInfo hold nested objects as JObject, so the first branch is the
    /// usual path. Either branch PascalCases the keys into a case-insensitive map. Returns null
    /// when the key is missing or holds another type.
    /// </summary>
    internal static Software.FileVersionInfo? ExtractFileVersionInfo(Dictionary<string, object> file, string key)
    {
        if (file.TryGetValue(key, out var valsObj))
        {
            // Check if it's JObject (from JSON scan → normalize it!)
            if (valsObj is JObject jObj)
            {
                var normalized = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var prop in jObj.Properties())
                {
                    normalized[prop.Name.ToPascalCase()] = ConvertJTokenToNativeType(prop.Value);
                }
                return new Software.FileVersionInfo(normalized);
            }
            else if (valsObj is Dictionary<string, object> dict)
            {
                var normalized = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in dict)
                {
                    normalized[kv.Key.ToPascalCase()] = kv.Value;
                }
                return new Software.FileVersionInfo(normalized);
            }
        }
        return null;
    }

    /// <summary>
    /// JSON integers become long and floats become double, so for example 5 comes back as a long
    /// rather than an int. Objects are converted recursively with PascalCased, case-insensitive
    /// keys, while arrays become lists of their element values.
    /// </summary>
    private static object? ConvertJTokenToNativeType(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.String:
                return token.Value<string>();
            case JTokenType.Integer:
                return token.Value<long>();
            case JTokenType.Float:
                return token.Value<double>();
            case JTokenType.Boolean:
                return token.Value<bool>();
            case JTokenType.Date:
                return token.Value<DateTime>();
            case JTokenType.Null:
                return null;

            case JTokenType.Array:
                return ((JArray)token).Values<object>().ToList();
            case JTokenType.Object:
                var objectDict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in (JObject)token)
                {
                    objectDict[kv.Key.ToPascalCase()] = ConvertJTokenToNativeType(kv.Value!);
                }
                return objectDict;
            default:
                return token.ToString();
        }
    }

}

/// <summary>
/// Represents the data model for a scan operation, including version information, scan details, and collected data.
/// </summary>
/// <remarks>The ScanJsonModel class is used to encapsulate all relevant information about a completed scan,
/// such as hardware, software, and computer inventory data. It is typically serialized to or deserialized from JSON
/// for communication between components or storage. Properties read from the scan JSON are mapped to their
/// corresponding JSON fields using DataMember attributes.</remarks>
[DataContract]
public class ScanJsonModel
{
    /// <summary>
    /// The scan json format version
    /// </summary>
    [DataMember(Name = "formatVersion")]
    public int FormatVersion { set; get; }

    /// <summary>
    /// Represents information about the scan, including its type and creation date.
    /// </summary>
    [DataMember(Name = "scanInfo")]
    public JsonScanInfo ScanInfo { set; get; }

    /// <summary>
    /// Basic info about computer
    /// </summary>
    [DataMember(Name = "computerInfo")]
    public AgentData ComputerInfo { set; get; }

    /// <summary>
    /// Hardware scan data
    /// </summary>
    [DataMember(Name = "hardware")]
    public Dictionary<string, object> Hardware { set; get; } = [];

    /// <summary>
    /// Software scan data
    /// </summary>
    [DataMember(Name = "software")]
    public Dictionary<string, object> Software { set; get; } = [];

    /// <summary>
    /// Extended Wmi Classes Data - dnsDomain property normalize
    /// </summary>
    public List<Dictionary<string, object>> HwWmiClassesData { set; get; } = [];

    /// <summary>
    /// Hw WMI Classes Relations Data
    /// </summary>
    public List<Dictionary<string, string>> HwWmiRelationsData { set; get; } = [];

    /// <summary>
    /// Normalized swRegistryData data
    /// </summary>
    public List<Dictionary<string, object>> SwRegistryData { set; get; } = [];

    /// <summary>
    /// Normalized swFilesData data
    /// </summary>
    public List<Dictionary<string, object>> SwFilesData { set; get; } = [];

    /// <summary>
    /// Filled by LoadInfo only for software scans that contain osVersionInfoEx. Having no
    /// DataMember, it is never read straight from the JSON.
    /// </summary>
    public OsVersionInfo? OsVersionInfo { set; get; }
}

/// <summary>
/// Plain settings holder; none of the helpers shown here read it.
/// </summary>
public class ScanLoadSettings
{
    public int? ParentNodeId { get; set; }
    public bool CreateNewComputer { get; set; }
    public bool EvaluateImmediatelly { get; set; }
    public string ScanName { get; set; }
}
