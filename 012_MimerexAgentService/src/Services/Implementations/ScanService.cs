/*
 * Builds one scan report, serializes it to indented JSON and returns it as gzip-compressed UTF-8
 * bytes. Every report has formatVersion, scanInfo and computerInfo, plus either a hardware or a
 * software section depending on the scan type. Each section comes from its scanner and is left out
 * when the scanner returns null, and any other scan type throws NotSupportedException. Dictionary
 * keys are camel-cased recursively before serialization, because the serializer's naming policy
 * renames object properties but not dictionary keys.
 */
using Mimerex.AgentService.Models.RestApiModels;
using Mimerex.AgentService.Utils;
using System.Management;
using System.Security.Principal;
using System.Text.Json;
using Microsoft.Extensions.Logging;
namespace Mimerex.AgentService.Services.Implementations
{
    public class ScanService : ServiceBase, IScanService
    {
        private readonly IIdentifierService identifierService;
        private readonly IScanHwService scanHwService;
        private readonly IScanSwService scanSwService;

        public ScanService(ILogger<ScanService> logger,
                           IIdentifierService identifierService,
                           IScanHwService scanHwService,
                           IScanSwService scanSwService)
            : base(logger)
        {
            this.identifierService = identifierService;
            this.scanHwService = scanHwService;
            this.scanSwService = scanSwService;
        }

        /// <summary>
        /// Only the software scanner receives the cancellation token, and the hardware scan runs
        /// synchronously on the calling thread.
        /// </summary>
        public async Task<byte[]> ScanAsync(ScanSettings scanSettings, AgentData agentData, CancellationToken cancellationToken)
        {
            logger.LogInformation("{Scan} - Creating scan...", nameof(ScanAsync));

            var finalJsonData = new Dictionary<string, object?>();

            finalJsonData["formatVersion"] = 1;
            finalJsonData["scanInfo"] = GetScanInfo(scanSettings);
            finalJsonData["computerInfo"] = GetComputerInfo(agentData, scanSettings.ScanId);

            switch (scanSettings.ScanType)
            {
                case ScanType.Hw:
                    logger.LogInformation("{Scan} - Scanning HW.", nameof(ScanAsync));

                    var hwData = scanHwService.Scan(agentData.DnsDomain);

                    logger.LogInformation("{Scan} - HW scan finished.", nameof(ScanAsync));

                    if (hwData != null)
                        finalJsonData["hardware"] = EnsureCamelCaseKeys(hwData);
                    break;

                case ScanType.Sw:
                    logger.LogInformation("{Scan} - Scanning SW.", nameof(ScanAsync));

                    var swData = await scanSwService.ScanAsync(scanSettings, cancellationToken);

                    logger.LogInformation("{Scan} - SW scan finished.", nameof(ScanAsync));

                    if (swData != null)
                        finalJsonData["software"] = EnsureCamelCaseKeys(swData);
                    break;

                default:
                    throw new NotSupportedException($"Scan type {scanSettings.ScanType} is not supported.");
            }

            logger.LogInformation("{Scan} - Scan created.", nameof(ScanAsync));

            // PropertyNamingPolicy camel-cases properties of typed and anonymous objects, such as
            // the file entries and RegistryListModel items from the software scan, which the key
            // conversion passes through untouched. PropertyNameCaseInsensitive only affects
            // reading JSON.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            // Converts keys at every depth of the report, including the section names and the
            // contents of scanInfo and computerInfo.
            var camelCaseData = EnsureCamelCaseKeys(finalJsonData);

            return CompressToGzip(System.Text.Json.JsonSerializer.Serialize(camelCaseData, options));
        }

        #region Scan info
        /// <summary>
        /// The timestamp uses the UTC clock and invariant culture with a literal Z suffix, so it
        /// does not depend on the machine's locale or time zone, and null include and exclude
        /// filters become empty strings.
        /// </summary>
        private Dictionary<string, object?> GetScanInfo(ScanSettings scanData)
        {
            logger.LogInformation("{GetScanInfo} - Processing scan info...", nameof(GetScanInfo));

            var scanInfo = new Dictionary<string, object?>
            {
                ["date"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture),
                ["type"] = scanData.ScanType.ToString(),
                ["isFullSwScan"] = scanData.SwFull,
                ["swInclude"] = scanData.SwInclude ?? string.Empty,
                ["swExclude"] = scanData.SwExclude ?? string.Empty
            };

            return scanInfo;
        }
        #endregion

        #region Computer info
        /// <summary>
        /// Null strings become empty strings and a null MAC list becomes an empty array, so every
        /// key is always present, while chassisTypeId and scanId pass through unchanged.
        /// </summary>
        private Dictionary<string, object?> GetComputerInfo(AgentData agentData, int scanId)
        {
            logger.LogInformation("{GetComputerInfo} - Processing computer info.", nameof(GetComputerInfo));

            var computerInfo = new Dictionary<string, object?>
            {
                ["mimerexAgentDeviceId"] = agentData.MimerexAgentDeviceId ?? string.Empty,
                ["hostname"] = agentData.Hostname ?? string.Empty,
                ["biosSerialNumber"] = agentData.BiosSerialNumber ?? string.Empty,
                ["macAddresses"] = agentData.MacAddresses ?? Array.Empty<string>(),
                ["model"] = agentData.Model ?? string.Empty,
                ["chassisTypeId"] = agentData.ChassisTypeId,
                ["domain"] = agentData.DnsDomain ?? string.Empty,
                ["scanId"] = scanId
            };

            return computerInfo;
        }
        #endregion

        #region Compression and Processing
        private byte[] CompressToGzip(string jsonData)
        {
            logger.LogInformation("{CompressToGzip} - Compressing data to Gzip format.", nameof(CompressToGzip));

            var jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonData);

            using var outputStream = new MemoryStream();
            // The gzip stream must be disposed before ToArray so that its final block and footer
            // reach outputStream. Disposing it also disposes outputStream, but
            // MemoryStream.ToArray still works afterwards.
            using (var gzipStream = new System.IO.Compression.GZipStream(outputStream, System.IO.Compression.CompressionLevel.SmallestSize))
            {
                gzipStream.Write(jsonBytes, 0, jsonBytes.Length);
            }

            return outputStream.ToArray();
        }

        /// <summary>
        /// Returns a new dictionary and leaves source unchanged. Nested Dictionary&lt;string,
        /// object?&gt; and IList&lt;object?&gt; values are rebuilt. Any other value, including a
        /// List&lt;RegistryListModel&gt;, which is not an IList&lt;object?&gt;, is kept by
        /// reference with its own keys as they are. If two keys convert to the same camel-case key,
        /// the one enumerated later wins.
        /// </summary>
        private Dictionary<string, object?> EnsureCamelCaseKeys(Dictionary<string, object?> source)
        {
            var result = new Dictionary<string, object?>();
            foreach (var kvp in source)
            {
                var camelKey = kvp.Key.ToCamelCase();

                if (kvp.Value is Dictionary<string, object?> subDict)
                {
                    result[camelKey] = EnsureCamelCaseKeys(subDict);
                }
                else if (kvp.Value is IList<object?> list)
                {
                    result[camelKey] = ProcessList(list);
                }
                else
                {
                    result[camelKey] = kvp.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps element order and count, rebuilding only the dictionaries and nested object lists
        /// inside and reusing every other element as is.
        /// </summary>
        private IList<object?> ProcessList(IList<object?> list)
        {
            var newList = new List<object?>();
            foreach (var item in list)
            {
                if (item is Dictionary<string, object?> dictItem)
                {
                    newList.Add(EnsureCamelCaseKeys(dictItem));
                }
                else if (item is IList<object?> subList)
                {
                    newList.Add(ProcessList(subList));
                }
                else
                {
                    newList.Add(item);
                }
            }
            return newList;
        }
        #endregion
    }
}
