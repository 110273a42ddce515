/*
 * Runs one scan of an address range and keeps the REST API's device objects in step with what SNMP
 * reports. RunScan expands the range into addresses and pings them in parallel. It keeps the hosts
 * whose SNMP agent answers one of the configured credentials, loads object types and property
 * kinds once, and passes each device through ProcessDevice. ProcessDevice picks the object type
 * from the description and reads the device. It then finds the device's object by MAC addresses or
 * by host name and IP, or creates it from a template, adds the missing properties and writes only
 * the changed values. Finally the range's NextRun is set from its cron expression.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Mimerex.Snmp.Scanner.Exceptions;
using Mimerex.Snmp.Scanner.Models;
using Mimerex.Snmp.Scanner.Models.Options;
using Mimerex.Snmp.Scanner.Models.SnmpDevices;
using Mimerex.Snmp.Scanner.Providers;
using Microsoft.Extensions.Options;
using NCrontab;
using static Mimerex.Snmp.Scanner.Models.Kind;
using Object = Mimerex.Snmp.Scanner.Models.Object;

namespace Mimerex.Snmp.Scanner.Services.Implementation
{
    /// <summary>
    /// Scans one address range: pings every address, asks those that answer for their SNMP
    /// description, picks each device's object type by the REST API's SNMP object types, reads the
    /// device's data and creates or updates its object through the REST API.
    /// </summary>
    public class ScanService : ServiceBase, IScanService
    {
        /// <summary>
        /// Milliseconds a ping waits for its reply.
        /// </summary>
        private const int PingTimeout = 1_000;

        /// <summary>
        /// Pings sent at once during the sweep.
        /// </summary>
        private const int ParallelPings = 64;

        /// <summary>
        /// The option values are taken once, at construction.
        /// </summary>
        private readonly ISnmpService snmpService;
        private readonly IRestApiClient restApiClient;
        private readonly IPingFactory pingFactory;
        private readonly IDateTimeProvider dateTimeProvider;
        private readonly SnmpOptions snmpOptions;
        private readonly RestApiOptions restApiOptions;

        public ScanService(ILogger<ScanService> logger,
                           ISnmpService snmpService,
                           IRestApiClient restApiClient,
                           IPingFactory pingFactory,
                           IDateTimeProvider dateTimeProvider,
                           IOptions<SnmpOptions> snmpOptions,
                           IOptions<RestApiOptions> restApiOptions)
            : base(logger)
        {
            this.snmpService = snmpService;
            this.restApiClient = restApiClient;
            this.pingFactory = pingFactory;
            this.dateTimeProvider = dateTimeProvider;
            this.snmpOptions = snmpOptions.Value;
            this.restApiOptions = restApiOptions.Value;
        }

        public async Task RunScan(IpRangeOptions options, CancellationToken cancellationToken)
        {
            logger.LogInformation("Scanning range {Range}.", options);

            // GetAddresses throws ScannerSettingsException for a bad range before any ping. The
            // exception leaves RunScan, so NextRun is not moved and the range stays due.
            var addresses = GetAddresses(options);
            var answering = await PingSweep(addresses, cancellationToken);
            logger.LogInformation("{Answering} of {Total} addresses of range {Range} answered ping.", answering.Count, addresses.Count, options);

            // Each device is asked with the credentials in turn; the first that gets a description
            // is used for the rest of its reads.
            var devices = new List<(IPEndPoint Endpoint, CredentialOptions Credentials, string Description)>();
            // answering is sorted by address, so devices are probed and processed in ascending
            // order. A host that answers no credential is not processed.
            foreach (var address in answering)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var endpoint = new IPEndPoint(address, snmpOptions.Port);
                foreach (var credentials in snmpOptions.Credentials)
                {
                    // Credentials are tried in their configured order, and the break stops at the
                    // first one that gets a description.
                    var description = snmpService.GetDescription(endpoint, credentials);
                    if (description != null)
                    {
                        logger.LogInformation("Device {IPAddress} answered SNMP ({Version}): {Description}", address, credentials.VersionCode, description);
                        devices.Add((endpoint, credentials, description));
                        break;
                    }
                }
            }

            // The REST API is contacted only when at least one device answered SNMP. Its data is
            // loaded once and shared by all devices of this scan.
            if (devices.Count != 0)
            {
                var context = await LoadRestApiData(cancellationToken);
                foreach (var (endpoint, credentials, description) in devices)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The filter lets cancellation through, which ends the whole scan and skips
                    // the NextRun update below.
                    try
                    {
                        await ProcessDevice(endpoint, credentials, description, context, cancellationToken);
                    }
                    catch (Exception exception) when (exception is not OperationCanceledException)
                    {
                        // One device's failure doesn't stop the others.
                        logger.LogError(exception, "Error while processing device {IPAddress}.", endpoint.Address);
                    }
                }
            }

            // Reached only when the scan completes, and measured from the time the scan ends.
            // Example: with cron "0 * * * *", a scan ending at 10:05 is next due at 11:00.
            options.NextRun = GetNextRun(options, dateTimeProvider.Now);
            logger.LogInformation("Scan of range {Range} done: {Devices} SNMP devices. Next scan at {NextRun}.", options, devices.Count, options.NextRun);
        }

        /// <summary>
        /// The object type of a device: the first SNMP object type whose regex matches the device's
        /// description gives it; a device no regex matches, or whose type is not listed, is an
        /// unknown device. Null when the object types are not known.
        /// </summary>
        public static ObjectType? FindObjectType(string description, IEnumerable<SnmpObjectType>? snmpObjectTypes, IEnumerable<ObjectType>? objectTypes)
        {
            // Regexes are tried in list order and case-insensitively, and an empty regex is
            // skipped. Example: the regex "printer" matches the description "Office Printer 4000".
            // A pattern that fails to parse makes Regex.IsMatch throw.
            var snmpObjectType = snmpObjectTypes?.FirstOrDefault(t => !string.IsNullOrEmpty(t.Regex) && Regex.IsMatch(description ?? string.Empty, t.Regex, RegexOptions.IgnoreCase));
            // With no matching SNMP object type, or with one whose ObjectTypeId isn't among
            // objectTypes, the unknown-device type is returned. The result is null only when
            // objectTypes is null or lacks that type.
            return objectTypes?.FirstOrDefault(t => t.Id == snmpObjectType?.ObjectTypeId)
                ?? objectTypes?.FirstOrDefault(t => t.Id == (int)ObjectType.TypeId.UnknownDevice);
        }

        /// <summary>
        /// When the range is due again: the next time of its cron expression, or now (the next
        /// pass of the scan task) without one.
        /// </summary>
        public static DateTime GetNextRun(IpRangeOptions options, DateTime now)
        {
            // Cron has five fields. Example: "0 2 * * *" at 01:30 gives 02:00 the same day. An
            // invalid expression makes Parse throw.
            return string.IsNullOrWhiteSpace(options.Cron) ? now : CrontabSchedule.Parse(options.Cron).GetNextOccurrence(now);
        }

        private static List<IPAddress> GetAddresses(IpRangeOptions options)
        {
            // Only IPv4 addresses pass; an IPv6 address or unparsable text is rejected.
            if (!IPAddress.TryParse(options.FromIpAddress, out var from) || from.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ScannerSettingsException($"Invalid first IPv4 address of range: '{options.FromIpAddress}'.");
            }
            // Without ToIpAddress, the range is the single address FromIpAddress.
            var to = from;
            if (!string.IsNullOrWhiteSpace(options.ToIpAddress)
                && (!IPAddress.TryParse(options.ToIpAddress, out to) || to.AddressFamily != AddressFamily.InterNetwork))
            {
                throw new ScannerSettingsException($"Invalid last IPv4 address of range: '{options.ToIpAddress}'.");
            }

            var first = ToNumber(from);
            var last = ToNumber(to);
            if (last < first)
            {
                throw new ScannerSettingsException($"Range {options} ends before it starts.");
            }

            var addresses = new List<IPAddress>();
            for (var number = first; number <= last; number++)
            {
                // BitConverter gives the lowest byte first on little-endian platforms. Reversing
                // puts the first octet first, so 167772417 becomes 10.0.1.1.
                addresses.Add(new IPAddress(BitConverter.GetBytes((uint)number).Reverse().ToArray()));
            }
            return addresses;
        }

        private static long ToNumber(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return ((long)bytes[0] << 24) | ((long)bytes[1] << 16) | ((long)bytes[2] << 8) | bytes[3];
        }

        private async Task<List<IPAddress>> PingSweep(List<IPAddress> addresses, CancellationToken cancellationToken)
        {
            var answering = new ConcurrentBag<IPAddress>();
            // At most ParallelPings pings run at once. Cancelling the token stops new pings from
            // starting and makes ForEachAsync throw.
            await Parallel.ForEachAsync(addresses, new ParallelOptions { MaxDegreeOfParallelism = ParallelPings, CancellationToken = cancellationToken }, async (address, token) =>
            {
                using var ping = pingFactory.Create();
                try
                {
                    // A timeout or an unreachable reply is not Success and simply leaves the
                    // address out.
                    var reply = await ping.SendPingAsync(address, PingTimeout);
                    if (reply.Status == IPStatus.Success)
                    {
                        answering.Add(address);
                    }
                }
                catch (PingException exception)
                {
                    // A PingException counts as no answer and is logged only at debug level. Any
                    // other exception ends the sweep.
                    logger.LogDebug(exception, "Ping of {IPAddress} failed.", address);
                }
            });
            // ConcurrentBag keeps no order, so the result is sorted numerically.
            return answering.OrderBy(ToNumber).ToList();
        }

        private async Task<RestApiData> LoadRestApiData(CancellationToken cancellationToken)
        {
            // The three lists are loaded one after another. Any of them may be null, which
            // ProcessDevice checks before saving anything.
            return new RestApiData
            {
                ObjectTypes = await restApiClient.GetObjectTypes(cancellationToken),
                SnmpObjectTypes = await restApiClient.GetSnmpObjectTypes(cancellationToken),
                PropertyKinds = (await restApiClient.GetObjectProperties(cancellationToken))?.ToList(),
            };
        }

        private async Task ProcessDevice(IPEndPoint endpoint, CredentialOptions credentials, string description, RestApiData data, CancellationToken cancellationToken)
        {
            var objectType = FindObjectType(description, data.SnmpObjectTypes, data.ObjectTypes);
            // The device is read and logged even when the REST data is missing, so the log still
            // shows what was found.
            var device = snmpService.GetDeviceData(endpoint, credentials, objectType);
            logger.LogInformation("Device {IPAddress} read as {DeviceClass} (object type {ObjectType}): host name {HostName}, MAC addresses {MacAddresses}.",
                device.IPAddress, device.GetType().Name, objectType?.Name ?? "unknown", device.HostName, string.Join(";", device.MacAddresses));

            // All three lists are needed. FindObjectId and CreateObject use the property kinds,
            // and CreateObject's null-forgiving use of the object types relies on this check.
            if (data.ObjectTypes == null || data.SnmpObjectTypes == null || data.PropertyKinds == null)
            {
                logger.LogError("Device {IPAddress} is not saved: object types or property kinds could not be loaded from the REST API at {Url}.", device.IPAddress, restApiOptions.Url);
                return;
            }

            Object? deviceObject;
            // Null both when no object matches and when the property kinds lack a needed name; in
            // either case a new object is created.
            var objectId = await FindObjectId(device, data.PropertyKinds, cancellationToken);
            if (objectId == null)
            {
                deviceObject = await CreateObject(device, objectType, data, cancellationToken);
            }
            else
            {
                deviceObject = await restApiClient.GetDevice(objectId.Value, cancellationToken);
                // An object not managed by the scanner is never changed. A null object falls
                // through and stops at the id check below.
                if (deviceObject != null && !deviceObject.IsManagedBySnmpScanner)
                {
                    logger.LogInformation("Object {ObjectId} of device {IPAddress} is not managed by the SNMP scanner; left as it is.", objectId, device.IPAddress);
                    return;
                }
            }
            // Stops here after a failed creation, a missing template or an object that could not
            // be loaded.
            if (deviceObject?.Id == null)
            {
                return;
            }
            var id = deviceObject.Id.Value;

            // The properties the object lacks are added first, so the changed values can be set on
            // all of them.
            var missingProperties = device.GetAllProperties(data.PropertyKinds);
            missingProperties.RemovePropertiesFromValue(deviceObject.Properties ?? Enumerable.Empty<ObjectProperty>());
            if (missingProperties.Value?.Count > 0)
            {
                // If adding the properties fails, no values are written this time, and the next
                // scan tries again.
                if (!await restApiClient.UpdateDevice(id, missingProperties, cancellationToken))
                {
                    return;
                }
                // Reloaded so the added properties are present, since GetChangedProperties skips
                // kinds the object lacks.
                deviceObject = await restApiClient.GetDevice(id, cancellationToken);
                if (deviceObject == null)
                {
                    return;
                }
            }

            // Only values whose text differs from the object's are sent, so an unchanged object
            // causes no write.
            var changedProperties = device.GetChangedProperties(deviceObject);
            if (changedProperties.Count == 0)
            {
                logger.LogInformation("Object {ObjectId} of device {IPAddress} is up to date.", id, device.IPAddress);
                return;
            }
            if (await restApiClient.UpdateDevice(id, new ObjectProperties { Value = changedProperties }, cancellationToken))
            {
                logger.LogInformation("Object {ObjectId} of device {IPAddress} updated: {Properties}.", id, device.IPAddress, string.Join(", ", changedProperties.Select(p => p.Name)));
            }
        }

        /// <summary>
        /// The existing object of a device: by its MAC addresses, else by host name or IP address
        /// among objects without MAC addresses; the oldest when several match.
        /// </summary>
        private async Task<int?> FindObjectId(UnknownDevice device, List<PropertyKind> propertyKinds, CancellationToken cancellationToken)
        {
            // These names are used in the REST API's filters, and all three are needed for the two
            // lookups below.
            var macAddressesPropName = propertyKinds.FirstOrDefault(k => k.KindCode == (int)KindCode.MACAddresses)?.Name;
            var hostnamePropName = propertyKinds.FirstOrDefault(k => k.KindCode == (int)KindCode.HostName)?.Name;
            var ipAddressPropName = propertyKinds.FirstOrDefault(k => k.KindCode == (int)KindCode.IPAddress)?.Name;
            if (macAddressesPropName == null || hostnamePropName == null || ipAddressPropName == null)
            {
                logger.LogWarning("The REST API lists no MAC addresses, host name or IP address property; device {IPAddress} is taken as new.", device.IPAddress);
                return null;
            }

            // A MAC match wins. Only when none is found are objects without MAC addresses searched
            // by host name or IP address.
            var ids = await restApiClient.FindDevicesByMacAddresses(device.MacAddresses, macAddressesPropName, cancellationToken);
            if (ids.Count == 0)
            {
                ids = await restApiClient.FindDevicesByHostnameOrIpWithoutMacAddresses(device.HostName, device.IPAddress, hostnamePropName, ipAddressPropName, macAddressesPropName, cancellationToken);
            }
            return ids.Count != 0 ? ids[0] : null;
        }

        /// <summary>
        /// Creates the device's object from its object type's default template in the folder of
        /// found network devices, and returns it with its properties.
        /// </summary>
        private async Task<Object?> CreateObject(UnknownDevice device, ObjectType? objectType, RestApiData data, CancellationToken cancellationToken)
        {
            // Nothing is created without an object type, as when the object types lack the
            // unknown-device type, or when the type has no default template.
            if (objectType?.DefaultTemplateObjectId == null)
            {
                logger.LogWarning("Device {IPAddress} is not created: object type {ObjectType} has no default template.", device.IPAddress, objectType?.Name);
                return null;
            }

            // The folder id is fetched on the first creation of the scan and reused afterwards. If
            // the lookup gives null, the next creation asks again.
            data.FoundDevicesFolderId ??= await restApiClient.GetFoundNetworkDevicesFolderId(data.ObjectTypes!, cancellationToken);
            // Only the kinds the device has values for are passed. Their values are written
            // afterwards by ProcessDevice's update.
            var created = await restApiClient.CreateDevice(objectType.DefaultTemplateObjectId.Value, data.FoundDevicesFolderId,
                device.GetPropertiesWithValue(data.PropertyKinds!), cancellationToken);
            if (created?.Id == null)
            {
                return null;
            }

            logger.LogInformation("Device {IPAddress} created as object {ObjectId} ({ObjectType}).", device.IPAddress, created.Id, objectType.Name);
            // The creation result is used only for its id and the log. ProcessDevice needs the
            // full object with its properties, so it is loaded here.
            return await restApiClient.GetDevice(created.Id.Value, cancellationToken);
        }

        /// <summary>
        /// What the REST API tells once per scan; null where it could not be loaded.
        /// </summary>
        private class RestApiData
        {
            public List<ObjectType>? ObjectTypes { get; set; }
            public List<SnmpObjectType>? SnmpObjectTypes { get; set; }
            public List<PropertyKind>? PropertyKinds { get; set; }
            /// <summary>
            /// Filled by CreateObject when first needed, not by LoadRestApiData.
            /// </summary>
            public int? FoundDevicesFolderId { get; set; }
        }
    }
}
