/*
 * Imports devices from Microsoft Intune and Windows Autopilot, read through Microsoft Graph, into
 * the asset management object store. ImportDevicesAsync first reloads two per-run caches: object
 * type info by class id and system property kinds by kind code. It then runs three passes in
 * order: create or update devices whose Intune sync data differs from what is stored, refresh
 * stored devices that still lack a last check-in value, and create bare computers for Autopilot
 * identities that match no existing computer. Device details are mapped through
 * ManagedDeviceModel.PropertyMap into object properties, and each written value is reported to the
 * custom apps client. Conflicting matches are flagged and logged by the import collision checker
 * and dropped from the sync.
 */
using Mimerex.ActivationKey.Modules;
using Mimerex.API.AM.Model;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.AM.Service.Interfaces;
using static Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Service.Models.AM.Intune;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net;

namespace Mimerex.Service.Services;

using CommonModel = Mimerex.API.Common.Model;
using DbModel = Mimerex.API.Common.Model.Database;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;

/// <summary>
/// One instance carries state between calls in its fields: ObjectTypeInfoDic and
/// PropertyKindInfoDict are rebuilt at the start of every ImportDevicesAsync, while
/// ScannerPropMapCache and ImportedObjectsNodeFolderNodeId are filled on first use and kept for the
/// instance's lifetime.
/// </summary>
internal class IntuneHardwareService : ServiceBase, IIntuneHardwareService
{
    private readonly IGraphApiService graphApiService;
    private readonly IObjectTypeService objectTypeService;
    private readonly IObjectPropertyService objectPropertyService;
    private readonly ICustomAppsClientService customAppsClientService;
    private readonly IAssetLibService assetLibService;
    private readonly ISpecialPersonTypeService specialPersonTypeService;
    private readonly IDbContext dbContext;
    private readonly IIntuneRepository intuneRepository;
    private readonly IActivationKeyService activationService;
    private readonly IPropertyService propertyService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IObjectRepository objectRepository;
    private readonly IManagedDeviceService managedDeviceService;
    private readonly IImportCollisionCheckerService importCollisionCheckerService;
    private readonly IMSEntraTenantService mSEntraTenantService;
    /// <summary>
    /// Read once in the constructor and used as the acting person for created objects,
    /// generated-property updates and collision log entries; the property-modified requests instead
    /// ask specialPersonTypeService for its system person on each call.
    /// </summary>
    private readonly int systemPersonId;
    /// <summary>
    /// The two retry failure callbacks return without throwing only when the latest exception is an
    /// HttpRequestException with one of these statuses (500, 503, 504); any other failure is turned
    /// into an AggregateException at once.
    /// </summary>
    private readonly List<HttpStatusCode> retryStatusCodes =
        [HttpStatusCode.InternalServerError, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout];
    /// <summary>
    /// Zero means not resolved yet; the first creation in either import path looks up or creates
    /// the folder and keeps its node id for later devices.
    /// </summary>
    private int ImportedObjectsNodeFolderNodeId;
    /// <summary>
    /// Passed with TenantId to every Graph call so each request is authenticated for the same
    /// application type.
    /// </summary>
    private const IWebServiceAuthenticationProvider.ApplicationType ApplicationType = IWebServiceAuthenticationProvider.ApplicationType.Intune;
    /// <summary>
    /// Resolved once in the constructor from the first tenant that has the Intune feature; it stays
    /// null when there is none and is passed to Graph as is.
    /// </summary>
    private readonly string? TenantId;
    /// <summary>
    /// Keyed by intClassId; GetObjectTypeInfo returns null for any class id not in here, and every
    /// caller treats that as an unknown type and skips the device.
    /// </summary>
    private Dictionary<int, ObjectTypeInfoModel> ObjectTypeInfoDic = new();

    public IntuneHardwareService(ILogger<IntuneHardwareService> logger,
        IDbContext dbContext,
        IIntuneRepository intuneRepository,
        IActivationKeyService activationService,
        IPropertyService propertyService,
        IPersonService personService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IObjectRepository objectRepository,
        IGraphApiService graphApiService,
        IObjectTypeService objectTypeService,
        IObjectPropertyService objectPropertyService,
        ICustomAppsClientService customAppsClientService,
        ISpecialPersonTypeService specialPersonTypeService,
        IAssetLibService assetLibService,
        IManagedDeviceService managedDeviceService,
        IImportCollisionCheckerService importCollisionCheckerService,
        IMSEntraTenantService mSEntraTenantService) : base(logger)
    {
        this.dbContext = dbContext;
        this.intuneRepository = intuneRepository;
        this.activationService = activationService;
        this.propertyService = propertyService;
        // The system person is read once here, so every later write by this instance uses this id.
        systemPersonId = personService.GetSystem().iPersonId;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.objectRepository = objectRepository;
        this.graphApiService = graphApiService;
        this.objectTypeService = objectTypeService;
        this.objectPropertyService = objectPropertyService;
        this.customAppsClientService = customAppsClientService;
        this.assetLibService = assetLibService;
        this.specialPersonTypeService = specialPersonTypeService;
        // ConvertOldSettingsIfExists reads intuneRepository and propertyService, so it has to stay
        // after both are assigned; it runs on every construction and returns early once the old
        // settings have been removed.
        ConvertOldSettingsIfExists();
        this.managedDeviceService = managedDeviceService;
        this.importCollisionCheckerService = importCollisionCheckerService;
        this.mSEntraTenantService = mSEntraTenantService;
        // With several tenants for the Intune feature only the first one returned is used.
        TenantId = mSEntraTenantService.GetByFeature(Feature.Intune).FirstOrDefault()?.AzureTenantId;
    }

    /// <summary>
    /// Any exception, cancellation included, is caught and written to the tenant diagnostics log,
    /// so the caller gets no error and stats may hold counts from only the passes that finished.
    /// </summary>
    public async Task ImportDevicesAsync(IntuneStatsModel stats, CancellationToken cancellationToken)
    {
        try
        {
            logger.LogInformation("--------------------------------------------------");
            // Both caches must be loaded before the passes: device handling looks up object types
            // in ObjectTypeInfoDic and turns kind codes into kind ids through
            // PropertyKindInfoDict.
            LoadObjectTypeInfoCache();
            LoadPropertyKindInfoCache();
            await CreateNewOrUpdateChangedDevicesAsync(stats, cancellationToken);
            await UpdateExistingDevicesWithoutIntuneLastCheckInValueAsync(cancellationToken);
            // Running the Autopilot pass last lets computers created from Intune in the first pass
            // already match by serial number or hostname, so they are not created again here.
            await LoadDevicesFromWindowsAutopilotAsync(stats, cancellationToken);
            logger.LogInformation("--------------------------------------------------");
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error importing devices from Intune.");
        }
    }

    /// <summary>
    /// Fetches Autopilot identities through GetWapDevices, skips each one whose serial number or
    /// display name matches an existing computer, and creates a simple computer for the rest with
    /// manufacturer, model, serial, BIOS serial and hostname set. Only successful creations are
    /// counted into stats.WapCreatedCount.
    /// </summary>
    private async Task LoadDevicesFromWindowsAutopilotAsync(IntuneStatsModel stats,
        CancellationToken cancellationToken)
    {
        // Retry.Do gets a one-second delay and the value 2; the failure callback either lets the
        // retry go on or throws an AggregateException joining every collected message, which ends
        // the pass in ImportDevicesAsync's catch.
        var wapDevices = await Retry.Do(
            async () => await GetWapDevices(cancellationToken),
            TimeSpan.FromSeconds(1),
            2,
            (exceptions, _) =>
            {
                // The cast in the second condition is reached only when the first test found an
                // HttpRequestException, since || stops early. Example: a last failure with status
                // 503 returns quietly, while a 404 or a parsing error throws.
                if (exceptions.Last() is not HttpRequestException
                    || !retryStatusCodes.Any(code => code == ((HttpRequestException)exceptions.Last()).StatusCode))
                {
                    throw new AggregateException("Exceptions encountered while fetching Windows Autopilot devices: \n" +
                                                    string.Join("\n\n",
                                                        exceptions.Select(ex => ex.Message)),
                                                    exceptions);
                }
            },
            () => logger.LogDebug("Fetching Windows Autopilot devices failed. Retrying...")
        );

        // One query with all serial numbers and display names replaces a lookup per device;
        // computers created later in this loop are not added to this result.
        var existingAmClientInfo = await intuneRepository.GetAmComputersBySnOrHostnameAsync(
            wapDevices.Select(x => x.SerialNumber), wapDevices.Select(x => x.DisplayName), cancellationToken
        );

        // The license module is fetched by numeric id and cast to AssetLicense; its computer count
        // is the limit checked for every unmatched device.
        var lic = (AssetLicense)activationService.GetModule(1253);
        var licenseLimitForComputers = lic.GetComputerCount();
        var createdComputers = 0;

        foreach (var wapDevice in wapDevices)
        {
            // Either field matching is enough, and both compare ignoring case. Example: a stored
            // hostname "PC-01" matches display name "pc-01" even when the serial numbers differ.
            var devicesMatchAnyFilter = existingAmClientInfo
                .Any(x => string.Equals(x.BiosSerialNumber, wapDevice.SerialNumber,
                    StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(x.Hostname, wapDevice.DisplayName, StringComparison.OrdinalIgnoreCase));

            if (devicesMatchAnyFilter)
            {
                continue;
            }

            // The current count is queried again for each device, so every creation counts against
            // the limit. Example: limit 100, count 99; the first unmatched device is created, the
            // count becomes 100 and the next one is skipped with a warning.
            var actualComputerCount = intuneRepository.GetActualComputerCount();

            if (actualComputerCount >= licenseLimitForComputers)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(
                    "A new computer '{Hostname}' hasn't been created (Asset Management license is exceeded).",
                    wapDevice.DisplayName);
                continue;
            }

            // Resolved lazily and shared with CreateNewDevice, so both import paths put new
            // objects in the same folder.
            if (ImportedObjectsNodeFolderNodeId == 0)
            {
                ImportedObjectsNodeFolderNodeId = intuneRepository.GetOrCreateImportedObjectsFolder();
            }

            // A zero result means no class was found for the name and model; the configured
            // default computer class is used then.
            var classId = objectTypeService.GetDeviceTypeId(wapDevice.DisplayName, wapDevice.Model, 0);

            if (classId == 0)
            {
                classId = propertyService.AM_DefaultComputerClass;
            }

            var amDeviceModel = intuneRepository.CreateSimpleComputer(
                classId,
                ImportedObjectsNodeFolderNodeId,
                wapDevice.DisplayName,
                systemPersonId);

            // A zero node id marks a failed creation; the device is logged and skipped and not
            // counted in createdComputers.
            if (amDeviceModel.intNodeId == 0)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(
                    "Import from Windows autopilot - can't create object type ID: {classId}, displayName: {displayName}, model: {model}",
                    classId, wapDevice.DisplayName, wapDevice.Model);
                continue;
            }

            objectPropertyService.UpdateValue(amDeviceModel.intNodeId, DbModel.tblKind.KindCode.Manufacturer, wapDevice.Manufacturer, false, true);
            objectPropertyService.UpdateValue(amDeviceModel.intNodeId, DbModel.tblKind.KindCode.Model, wapDevice.Model, false, true);
            objectPropertyService.UpdateValue(amDeviceModel.intNodeId, DbModel.tblKind.KindCode.SerialNo, wapDevice.SerialNumber, false, true);

            // A blacklisted BIOS serial is stored as null in BIOS_SerialNumber, while SerialNo
            // above still gets the raw value from Autopilot.
            if (IsPropertyValueBlacklistedInAm(KindCode.BIOS_SN, wapDevice.SerialNumber))
            {
                objectPropertyService.UpdateValue(amDeviceModel.intNodeId, DbModel.tblKind.KindCode.BIOS_SerialNumber,
                    null, false, true);
            }
            else
            {
                objectPropertyService.UpdateValue(amDeviceModel.intNodeId, DbModel.tblKind.KindCode.BIOS_SerialNumber,
                    wapDevice.SerialNumber, false, true);
            }

            objectPropertyService.UpdateValue(amDeviceModel.intNodeId, DbModel.tblKind.KindCode.HostName, wapDevice.DisplayName, false, true);

            // Generated properties of the new object are set to an empty value by the system
            // person, as UpdateDeviceProperties does for new Intune devices.
            var generatedProperties = intuneRepository.GetGeneratedProperties(amDeviceModel.intNodeId);
            foreach (var property in generatedProperties)
            {
                intuneRepository.UpdateGeneratedPropertyWithEmptyValue(amDeviceModel.intNodeId, property, systemPersonId);
            }
            createdComputers++;
        }

        // The stats value is replaced, not added to; devices skipped by a match, the license limit
        // or a failed creation are not in it.
        stats.WapCreatedCount = createdComputers;
    }

    /// <summary>
    /// Passes FilterWapDevices to the paginated Graph helper as its filter, so only unassigned
    /// identities come back.
    /// </summary>
    private async Task<IEnumerable<WapDeviceIdentityModel>> GetWapDevices(CancellationToken cancellationToken)
    {
        const string serviceUrl = "https://graph.microsoft.com/v1.0/deviceManagement/windowsAutopilotDeviceIdentities/";
        var wbem = await graphApiService.GetGraphPaginatedFilteredData<WapDeviceIdentityModel>(
            serviceUrl, ApplicationType, TenantId,
            FilterWapDevices, cancellationToken);
        return wbem;
    }

    /// <summary>
    /// Only identities whose ManagedDeviceId equals UnassignedManagedDeviceId are kept; all others
    /// are dropped before any matching.
    /// </summary>
    private static IEnumerable<WapDeviceIdentityModel> FilterWapDevices(IEnumerable<WapDeviceIdentityModel> wapDevices)
    {
        return wapDevices.Where(d => d.ManagedDeviceId == UnassignedManagedDeviceId);
    }

    /// <summary>
    /// For stored devices that lack a last check-in value, fetches the Intune detail and writes the
    /// mapped properties with isNewDevice false, reporting each write. A device that Intune no
    /// longer knows gets a text marker in IntuneLastCheckIn; other failures are logged and the loop
    /// moves on.
    /// </summary>
    private async Task UpdateExistingDevicesWithoutIntuneLastCheckInValueAsync(CancellationToken cancellationToken)
    {
        var devices = intuneRepository.GetDevicesWithoutIntuneLastCheckInValue();

        // A null or empty result ends the pass without any Graph call.
        if (devices == null || !devices.Any())
        {
            return;
        }

        logger.LogDebug("Found {count} existing AM devices.", devices.Count());

        foreach (var device in devices)
        {
            if (string.IsNullOrEmpty(device.IntuneDeviceId))
            {
                // The device is logged and skipped, and the remaining devices are still processed.
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(new NullReferenceException($"Error: NULL Id for nodeId '{device.intNodeId}'."));
                continue;
            }

            logger.LogInformation("Processing device ID: {IntuneDeviceId}", device.IntuneDeviceId);
            // Checked before the network call and outside the try, so cancellation leaves this
            // pass and reaches ImportDevicesAsync's catch; the general catch below also excludes
            // OperationCanceledException for the same reason.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var managedDevice = await GetManagedDeviceDetail(device.IntuneDeviceId, cancellationToken);

                // The type comes from the stored class id; a class missing from the cache gives
                // null and the device is skipped with a warning.
                var objectTypeInfo = GetObjectTypeInfo(device.lintClassId);

                if (objectTypeInfo == null)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger()
                        .Warn("Unknown object type for '{Hostname}'.", managedDevice.DeviceName);
                    continue;
                }

                // isNewDevice is false, so stored values can block overwrites through
                // CheckConnectorsConflict and generated properties are left alone.
                var updatedCount = UpdateDeviceProperties(device, managedDevice, objectTypeInfo, false, out var updatedProperties);
                
                foreach (var   updatedProperty in updatedProperties)
                {
                    // The indexer throws KeyNotFoundException when a written kind code has no
                    // system kind row; the general catch below logs it and any remaining reports
                    // for this device are not sent.
                    var request =
                        new Mimerex.API.Common.Model.CustomApps.Requests.OnObjectPropertyModifiedRequest(device.intNodeId,
                            PropertyKindInfoDict[updatedProperty.Key].intKindId, specialPersonTypeService.GetSystem().iPersonId,
                            updatedProperty.Value);
                    customAppsClientService.IObjectPropertyAutoAction_OnObjectPropertyModified(request);
                }

                logger.LogInformation("Updated {updatedCount} properties.", updatedCount);
            }
            catch (AggregateException ex)
            {
                // Only an inner exception of exactly ResourceNotFoundException counts as not
                // found, because GetType is compared and derived types do not match; any other
                // AggregateException is logged as a failed fetch.
                if (ex.InnerExceptions.Where(ex => ex.GetType() == typeof(Mimerex.API.Common.Exceptions.ResourceNotFoundException)).Any())
                {
                    logger.LogWarning("Device with ID '{Id}' not found in the MS Intune.", device.IntuneDeviceId);
                    // The last check-in property gets the text "Device not found in Intune"
                    // instead of a time.
                    objectPropertyService.UpdateValue(device.intNodeId, (DbModel.tblKind.KindCode)KindCode.IntuneLastCheckIn, "Device not found in Intune", true, true);
                    continue;
                }
                logger.LogDebug("Could not acquire details of device {id}. Device update was skipped.", device.IntuneDeviceId);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogDebug("Could not acquire details of device {id}. Device update was skipped.", device.IntuneDeviceId);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex);
            }
        }
    }

    /// <summary>
    /// Fetches the scoped Intune device list, works out new and changed devices with collisions
    /// removed, then for each one fetches the detail, creates the object if it is new, prepares the
    /// lockout table and class template inside a transaction, and writes the properties after the
    /// commit. Afterwards the not-synced properties of stored devices missing from Intune are
    /// cleared and the counts go into stats.
    /// </summary>
    private async Task CreateNewOrUpdateChangedDevicesAsync(IntuneStatsModel stats, CancellationToken cancellationToken)
    {
        var managedDevices = await GetFilteredIntuneDevices(cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();

        logger.LogDebug("Found {count} filtered devices.", managedDevices?.Count());

        // An empty list returns before the lockout table is cleared and before the stats are
        // written.
        if (managedDevices == null || !managedDevices.Any())
        {
            return;
        }

        // cleanup while AM model was changed
        ClearScannerPropertyLockoutTable();

        var amDevicesNotFoundInIntune = new List<int>(); // list of intNodeIds which are not synced from Intune

        // The out list replaces the empty list created above with the node ids of stored devices
        // not in the Intune result.
        var devicesToSync = GetNewOrChangedDevices(managedDevices, out amDevicesNotFoundInIntune);

        if (devicesToSync == null || devicesToSync.Count == 0)
        {
            logger.LogDebug("No changes in Intune.");
            return;
        }

        var created = 0;
        var total = 0;

        foreach (var itemOverview in devicesToSync)
        {
            // Entries without an Intune id are skipped and not counted in total.
            if (itemOverview.Id == null)
            {
                continue;
            }

            logger.LogDebug("Processing device ID: {id}", itemOverview.Id);
            cancellationToken.ThrowIfCancellationRequested();

            ManagedDeviceModel managedDevice;
            try
            {
                // This catch takes every exception, cancellation included; if another device
                // follows, the ThrowIfCancellationRequested at the top of its iteration stops the
                // loop.
                managedDevice = await GetManagedDeviceDetail(itemOverview.Id, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogDebug("Could not acquire details of device {id}. Device update was skipped.", itemOverview.Id);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex);
                continue;
            }

            logger.LogDebug("Successfully acquired details.");

            cancellationToken.ThrowIfCancellationRequested();
            
            // The detail response does not carry the stored values, so the sync times and stored
            // user principal name from the overview built by GetNewOrChangedDevices are copied
            // before WasChangedInIntune is read.
            managedDevice.LastSyncDateTime = itemOverview.LastSyncDateTime;
            managedDevice.AmLastSyncDateTime = itemOverview.AmLastSyncDateTime;
            managedDevice.AmUserPrincipalName = itemOverview.AmUserPrincipalName;

            if (!managedDevice.WasChangedInIntune)
            {
                continue;
            }

            // An overview from the new-device branch of GetNewOrChangedDevices has no NodeId, so
            // null or 0 marks a device that must be created.
            var isNewDevice = (itemOverview.NodeId == null || itemOverview.NodeId == 0);

            // The transaction covers object creation, the lockout table and the template update;
            // it is committed before UpdateDeviceProperties, so the property writes run outside
            // it.
            using (var transaction = dbContext.GetScope())
            {
                try
                {
                    transaction.BeginTransaction();

                    MimerexDeviceModel amDevice;
                    if (isNewDevice)
                    {
                        logger.LogDebug("Device not found in AM.");

                        var hasSerialNumber = !string.IsNullOrEmpty(managedDevice.SerialNumber);
                        var hasDeviceName = !string.IsNullOrEmpty(managedDevice.DeviceName);
                        // A device with neither a serial number nor a device name is skipped
                        // before any object is created and is not counted in total.
                        if (!hasSerialNumber && !hasDeviceName)
                        {
                            tenantDiagnosticsLogService.GetDiagnosticsLogger()
                                .Warn(
                                    "Device with ID '" + itemOverview.Id +
                                    "' was not created in the AM, becasuse it has no Serial number nor Device name.");
                            continue;
                        }
                        // CreateNewDevice throws InvalidOperationException for a device type with
                        // no mapped class, which the catch below logs; for an unknown type or an
                        // exceeded license it returns a model whose node id is checked next.
                        amDevice = CreateNewDevice(managedDevice);
                        
                        if (amDevice.intNodeId == 0)
                        {
                            // can't create new device because object type is not found; do not recalculate, do not add to matchmap and do not update any values
                            continue;
                        }

                        logger.LogDebug("Created new device '{type}': {deviceName}", managedDevice.DeviceType.ToString(), managedDevice.DeviceName);
                        // created counts each device whose object was created, even when a later
                        // step for that device fails.
                        var saved = created; created = ++saved;
                    }
                    else
                    {
                        // ClassId is expected whenever NodeId is set, as GetNewOrChangedDevices
                        // fills both together; a null ClassId makes .Value throw
                        // InvalidOperationException, which the catch below logs.
                        amDevice = new MimerexDeviceModel()
                        {
                            intNodeId = itemOverview.NodeId!.Value,
                            lintClassId = itemOverview.ClassId!.Value
                        };
                    }

                    if (amDevice == null)
                    {
                        throw new NullReferenceException($"Error: Device ID: '{itemOverview.Id}' not found in DB and creation failed.");
                    }

                    // An unknown class skips the device after creation; no properties are written
                    // for it.
                    var objectTypeInfo = GetObjectTypeInfo(amDevice.lintClassId);

                    if (objectTypeInfo == null)
                    {
                        tenantDiagnosticsLogService.GetDiagnosticsLogger()
                            .Warn("Unknown object type for '{Hostname}'.", managedDevice.DeviceName);
                        continue;
                    }

                    // Recalculated at most once per class for this instance, since
                    // ScannerPropMapCache remembers each class id.
                    RecalculateScannerPropertyLockoutTable(objectTypeInfo);

                    // copy attributes to template AM
                    CheckTemplateForIntuneDeviceIdProperty(objectTypeInfo);

                    transaction.CommitTransaction();

                    // For a new device CheckConnectorsConflict is skipped and the generated
                    // properties are filled after the mapped ones.
                    var updatedCount = UpdateDeviceProperties(amDevice, managedDevice, objectTypeInfo, isNewDevice, out var updatedProperties);

                    // A kind code missing from PropertyKindInfoDict throws KeyNotFoundException
                    // here; it does not match the catch filter below, so it ends the whole pass
                    // through ImportDevicesAsync's catch.
                    foreach (var updatedProperty in updatedProperties)
                    {
                        var request =
                            new Mimerex.API.Common.Model.CustomApps.Requests.OnObjectPropertyModifiedRequest(amDevice.intNodeId,
                                PropertyKindInfoDict[updatedProperty.Key].intKindId, specialPersonTypeService.GetSystem().iPersonId,
                                updatedProperty.Value);
                        customAppsClientService.IObjectPropertyAutoAction_OnObjectPropertyModified(request);
                    }

                    logger.LogDebug("Device ID: '{intNodeid}' - Updated {updatedCount} properties.", amDevice.intNodeId, updatedCount);
                }
                catch (Exception ex) when (ex is NullReferenceException or InvalidOperationException)
                {
                    // Only NullReferenceException and InvalidOperationException are handled per
                    // device; the loop then goes on and the device still counts in total.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex);
                }
            }

            // This counts each device that got past the change check and reached the end of its
            // transaction block, including ones where an exception was caught.
            var totalOld = total++;
        }

        // Stored devices absent from the Intune list get both not-synced properties set to null.
        foreach (var nodeId in amDevicesNotFoundInIntune)
        {
            objectPropertyService.UpdateValue(nodeId, (DbModel.tblKind.KindCode)KindCode.Intune_NotSyncedSince, null, false, true);
            objectPropertyService.UpdateValue(nodeId, (DbModel.tblKind.KindCode)KindCode.Intune_NotSyncedReason, null, false, true);
        }

        stats.IntuneCreatedCount = created;
        // Updated is derived from the two counters. Example: 5 devices reach the end of their
        // transaction block and 2 of them were created, so 3 are reported as updated.
        stats.IntuneUpdatedCount = (total - created);
        stats.MarkedNotFoundAmDevices = amDevicesNotFoundInIntune.Count;
    }

    /// <summary>
    /// Returns null for a null class id as well as for a class that is not in the cache.
    /// </summary>
    private ObjectTypeInfoModel GetObjectTypeInfo(int? classId)
    {
        if (classId == null)
        {
            return null;
        }

        if (ObjectTypeInfoDic.TryGetValue(classId.Value, out var objectTypeInfo))
        {
            return objectTypeInfo;
        }

        return null;
    }
    // List<int> amDevicesNotFoundInIntune -- list of intNodeIds which are not found in Intune
    private List<ManagedDeviceModel> GetNewOrChangedDevices(IEnumerable<ManagedDeviceModel> managedDevices, out List<int> amDevicesNotFoundInIntune)
    {
        // tblObject MS Entra devices
        var amDevicesAlreadyImported = intuneRepository.GetExistingAmDevices();

        // Except compares by ManagedDeviceModel's equality; each stored device left over
        // contributes its NodeId, and .Value requires every stored device to have one.
        amDevicesNotFoundInIntune = amDevicesAlreadyImported.Except(managedDevices).Select(x => x.NodeId!.Value).ToList();

        // tblObject + lastseendatetime MS Entra device
        var devicesToSync = new List<ManagedDeviceModel>();

        // Collects, through the collision checker, each Intune device under the node it maps to,
        // with 0 for a device that has no node yet; it decides which devices are flagged and
        // dropped.
        var matchMap = new Dictionary<int, CollisionInfoModel>();

        foreach (var intuneDevice in managedDevices)
        {
            // Matching by Intune device id comes first; the list is searched once per Intune
            // device.
            var foundInAm = amDevicesAlreadyImported.FirstOrDefault(x => x.Id == intuneDevice.Id);

            // Without an id match, GetExistingDeviceNode searches by hardware values or hostname;
            // it throws ArgumentNullException for a null Id, which ends the pass.
            if (foundInAm == null)
            {
                // is it possible that MS device already exists in Mimerex as manually created device
                var existingAmDevice = GetExistingDeviceNode(intuneDevice);

                if (existingAmDevice != null)
                {
                    // An object found this way is wrapped with its node, class and stored values,
                    // so it is handled as an existing device from here on.
                    foundInAm = new ManagedDeviceModel()
                    {
                        NodeId = existingAmDevice.intNodeId,
                        ClassId = existingAmDevice.lintClassId,
                        Id = intuneDevice.Id,
                        LastSyncDateTime = intuneDevice.LastSyncDateTime,
                        UserPrincipalName = intuneDevice.UserPrincipalName,

                        AmLastSyncDateTime = existingAmDevice.IntuneLastCheckIn,
                        AmUserPrincipalName = existingAmDevice.UserPrincipalName,
                        ImportDuplicateAlert = existingAmDevice.ImportDuplicateAlert
                    };
                }
            }

            // Still unmatched, so the device is queued for creation with no NodeId.
            if (foundInAm == null)
            {
                // someone deleted the device or MS Intune device is a new device
                // synced device is not in Mimerex
                devicesToSync.Add(intuneDevice); // this device hasn't been imported yet

                // The Intune model's serial number is nulled before the collision data is added,
                // so a blacklisted serial is not used when matching devices to each other.
                if (IsPropertyValueBlacklistedInAm(KindCode.BIOS_SN, intuneDevice.SerialNumber))
                {
                    intuneDevice.SerialNumber = null;
                }

                importCollisionCheckerService.AddImportedInfo(0, intuneDevice, matchMap);
            }
            else
            {
                // the device has same Id, but has different Intune Sync

                var amDevice = new ManagedDeviceModel()
                {
                    NodeId = foundInAm.NodeId,
                    ClassId = foundInAm.ClassId,
                    Id = intuneDevice.Id,
                    LastSyncDateTime = intuneDevice.LastSyncDateTime,
                    UserPrincipalName = intuneDevice.UserPrincipalName,
                    AmUserPrincipalName = foundInAm.AmUserPrincipalName,
                };


                // The stored sync time is converted to UTC before WasChangedInIntune compares it
                // with the Intune value.
                amDevice.AmLastSyncDateTime = foundInAm.AmLastSyncDateTime?.ToUniversalTime();

                if (amDevice.WasChangedInIntune)
                {
                    devicesToSync.Add(amDevice);
                }

                // Collision data is added for every matched device, changed or not, together with
                // its stored duplicate alert flag.
                importCollisionCheckerService.AddImportedInfo(foundInAm?.NodeId ?? 0, intuneDevice, matchMap, foundInAm?.ImportDuplicateAlert ?? false);
            }
        }

        SetAndLogCollisions(matchMap);

        // Every queued device whose Id appears among the colliding objects is dropped. Example:
        // two Intune devices that both match one stored node are both removed, and neither is
        // created nor updated in this run.
        var toRemove = importCollisionCheckerService.GetCollidingRecords(matchMap).SelectMany(c => c.Value.CollidingObjects);
        devicesToSync.RemoveAll(d => toRemove.Any(r => d.Id == r.Id));

        return devicesToSync;
    }

    /// <summary>
    /// For each colliding node the checker wants logged, writes an object log entry and sets the
    /// import conflict flag in one transaction per node, then clears the flag on the nodes the
    /// checker returns as no longer in conflict.
    /// </summary>
    private void SetAndLogCollisions(IDictionary<int, CollisionInfoModel> matchMap)
    {
        var recordsWithConflict = importCollisionCheckerService.GetCollidingRecords(matchMap);

        foreach (var conflictInfo in recordsWithConflict)
        {
            if (importCollisionCheckerService.ShouldLogCollision(conflictInfo.Key, matchMap))
            {
                var log = importCollisionCheckerService.GetCollisionLog(conflictInfo.Key, systemPersonId, matchMap);
                using (var transaction = dbContext.GetScope())
                {
                    transaction.BeginTransaction();
                    objectRepository.InsertIntoObjectLog(log);
                    intuneRepository.SetImportConflict(conflictInfo.Key, true);
                    transaction.CommitTransaction();
                }
            }
        }
        var toUnset = importCollisionCheckerService.GetNodesToUnsetCollisionFlag(matchMap);
        foreach (var nodeId in toUnset)
        {
            intuneRepository.SetImportConflict(nodeId, false);
        }
    }

    private void ClearScannerPropertyLockoutTable()
    {
        intuneRepository.ClearScannerPropertyLockoutTable();
    }

    /// <summary>
    /// Class ids whose lockout table this instance has recalculated; nothing in this class removes
    /// entries, so each class is recalculated at most once per instance.
    /// </summary>
    private List<int> ScannerPropMapCache = new();
    /// <summary>
    /// Compared with each Autopilot identity's ManagedDeviceId in FilterWapDevices.
    /// </summary>
    private const string UnassignedManagedDeviceId = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// Walks PropertyMap for the device's type, reads each Intune value by reflection using the
    /// attribute name, writes it to the object and records it in updatedProperties. The return is
    /// the number of writes; an exception is logged and the count and dictionary reached so far are
    /// returned.
    /// </summary>
    private int UpdateDeviceProperties(MimerexDeviceModel amDevice, ManagedDeviceModel managedDevice, ObjectTypeInfoModel objectTypeInfo, bool isNewDevice, out Dictionary<KindCode, object?> updatedProperties)
    {
        ArgumentNullException.ThrowIfNull(amDevice, nameof(amDevice));
        ArgumentNullException.ThrowIfNull(managedDevice, nameof(managedDevice));

        // When hardware detection data exists for the node, only properties flagged AlwaysUpdate
        // are written.
        var haveHwDetection = intuneRepository.HaveDeviceHwDetectionInAm(amDevice.intNodeId);
        int updatedProps = 0;

        updatedProperties = [];
            
        try
        {
            // we have to check connectors only when user edits already imported device
            var connectorsWithValue = CheckConnectorsConflict(amDevice.intNodeId, objectTypeInfo, isNewDevice);

            // Any class not marked as a computer is handled with the mobile phone property map.
            var managedDeviceType = objectTypeInfo.bComputer ? ManagedDeviceType.Computer : ManagedDeviceType.MobilePhone;

            foreach (var prop in ManagedDeviceModel.PropertyMap[managedDeviceType])
            {
                // connector KindCode must be updated by user always
                if (haveHwDetection && !prop.Flags.HasFlag(ScannerPropertyModel.Behavior.AlwaysUpdate))
                {
                    // HW detection to AM Device is relative tight and it's not possible to update old localhost devices
                    // connector KindCode is always updated (by every user in any case BUT warning needs to be thrown via checkConnectorsConflict)
                    // all other props kinds only updated when attr value is missing
                    continue;
                }

                // A property name not found on ManagedDeviceModel yields null, which is then
                // skipped like any missing value.
                var intuneValue = typeof(ManagedDeviceModel).GetProperty(prop.IntuneAttrName)?.GetValue(managedDevice);
                // Null values are skipped except for Intune_NotSyncedReason, which is written as
                // null and so clears any stored reason.
                if ((intuneValue == null) && (prop.AmKindCode != KindCode.Intune_NotSyncedReason))
                {
                    continue;
                }

                // For an existing device with a stored Intune id, a kind code that already holds a
                // non-empty value is not overwritten. Example: stored Model "A" and Intune Model
                // "B" leave "A" in place.
                if (intuneValue != null && connectorsWithValue != null && connectorsWithValue.ContainsKey(prop.AmKindCode!) && !string.IsNullOrEmpty(connectorsWithValue[prop.AmKindCode!]))
                {
                    continue;
                }

                // A blacklisted BIOS serial is written as null rather than being skipped.
                if (prop.AmKindCode == KindCode.BIOS_SN && IsPropertyValueBlacklistedInAm(KindCode.BIOS_SN, intuneValue?.ToString()))
                {
                    intuneValue = null;
                }

                var property = new ScannerPropertyModel(prop, intuneValue);
                // Only IntuneLastCheckIn writes are passed false as the last argument of
                // UpdateValue.
                var includeInAmLog = !(prop.AmKindCode == KindCode.IntuneLastCheckIn);

                objectPropertyService.UpdateValue(amDevice.intNodeId, (DbModel.tblKind.KindCode)prop.AmKindCode!, property?.Value, false, includeInAmLog);
                // Add throws if PropertyMap lists a kind code twice; the catch below logs that and
                // stops the remaining writes.
                updatedProperties.Add(prop.AmKindCode!, property?.Value);
                updatedProps++;
            }

            if (isNewDevice)
            {
                var generatedProperties = intuneRepository.GetGeneratedProperties(amDevice.intNodeId);
                foreach (var property in generatedProperties)
                {
                    // A generated property is counted only when its update returns true.
                    updatedProps += intuneRepository.UpdateGeneratedPropertyWithEmptyValue(amDevice.intNodeId, property, systemPersonId) == true ? 1 : 0;
                }
            }
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, $"Device - ID: {amDevice.intNodeId} - could not be updated. Reason: {ex.Message}");
        }

        return updatedProps;
    }

    /// <summary>
    /// Returns the stored values of every mapped kind code plus IntuneDeviceId, but only for an
    /// existing node whose class template contains IntuneDeviceId and whose stored IntuneDeviceId
    /// is non-empty; otherwise null, which puts no limit on the writes.
    /// </summary>
    private IDictionary<KindCode, string>? CheckConnectorsConflict(int nodeId, ObjectTypeInfoModel objectTypeInfo, bool isNewDevice)
    {
        // Existing values are checked only for existing nodes whose class template contains
        // IntuneDeviceId.
        var computerHasConnector = !isNewDevice && objectPropertyService.TemplateContains(objectTypeInfo.intClassId, (DbModel.tblKind.KindCode)KindCode.IntuneDeviceId);
        if (!computerHasConnector)
        {
            return null;
        }

        var managedDeviceType = objectTypeInfo.bComputer ? ManagedDeviceType.Computer : ManagedDeviceType.MobilePhone;
        var kindCodesForUpdate = ManagedDeviceModel.PropertyMap[managedDeviceType].Select(x => x.AmKindCode).ToList();
        kindCodesForUpdate.Add(KindCode.IntuneDeviceId);

        var propsWithValue = objectPropertyService.GetValuesByKindCodes(nodeId, kindCodesForUpdate.Select(k => (DbModel.tblKind.KindCode)k)).ToDictionary(x => (KindCode)x.Key, x => x.Value);
                
        if (propsWithValue.ContainsKey(KindCode.IntuneDeviceId) && !string.IsNullOrEmpty(propsWithValue[KindCode.IntuneDeviceId]))
        {
            return propsWithValue;
        }

        return null;
    }

    /// <summary>
    /// Skips class 0 and classes already done, then passes the single locking kind code and a
    /// comma-separated list of the other kind code numbers, such as "3,7,9", to the asset library.
    /// </summary>
    private void RecalculateScannerPropertyLockoutTable(ObjectTypeInfoModel objectTypeInfo)
    {
        var classId = objectTypeInfo.intClassId;

        if (classId == 0)
        {
            return;
        }

        if (ScannerPropMapCache.Contains(classId))
        {
            return;
        }

        var deviceType = objectTypeInfo.bComputer ? ManagedDeviceType.Computer : ManagedDeviceType.MobilePhone;
        // First throws InvalidOperationException when no mapped property has IsLocking; the
        // caller's catch filter logs it and skips the device.
        var lockingProperty = ManagedDeviceModel.PropertyMap[deviceType].Where(x => x.Flags.HasFlag(ScannerPropertyModel.Behavior.IsLocking)).Select(x => x.AmKindCode).First();
        var nonLockingProperties = string.Join(",", ManagedDeviceModel.PropertyMap[deviceType].Where(x => !x.Flags.HasFlag(ScannerPropertyModel.Behavior.IsLocking)).Select(x => ((int)x.AmKindCode).ToString()));
        assetLibService.RecalculateScannerPropertyLockoutByClass(1, classId, (int)lockingProperty, nonLockingProperties);
        ScannerPropMapCache.Add(classId);
    }

    /// <summary>
    /// Picks the class from the device name and model, or else the first class mapped to the device
    /// type, and for computers then the configured default computer class. Example: a computer with
    /// no name match gets AM_DefaultComputerClass, while a phone gets the first class mapped for
    /// phones.
    /// </summary>
    private MimerexDeviceModel CreateNewDevice(ManagedDeviceModel managedDevice)
    {
        if (ImportedObjectsNodeFolderNodeId == 0)
        {
            ImportedObjectsNodeFolderNodeId = intuneRepository.GetOrCreateImportedObjectsFolder();
        }

        var classId = objectTypeService.GetDeviceTypeId(managedDevice.DeviceName, managedDevice.Model, 0);
        
        if (classId == 0)
        {
            // Falls back to the first class that ManagedDeviceModel.ClassMap maps to the device
            // type.
            var nullableClassId =
                managedDeviceService.GetFirstClassIdForDeviceType(ManagedDeviceModel.ClassMap, managedDevice.DeviceType);
            if (nullableClassId == null)
            {
                // This throws for a device type with no mapped class. The caller's catch logs it
                // and goes on with the next device.
                throw new InvalidOperationException($"{managedDevice.DeviceType} is not mapped to any classId");
            }

            classId = nullableClassId.Value;

            // devices without Type name are represented by default mobile and computer classes
            if (managedDevice.DeviceType == ManagedDeviceType.Computer)
            {
                classId = propertyService.AM_DefaultComputerClass;
            }
        }

        MimerexDeviceModel amDevice = new MimerexDeviceModel();

        var info = GetObjectTypeInfo(classId);
        
        if (info == null)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger()
                .Warn("Unknown object type for '{Hostname}'. Object hasn't been created.", managedDevice.DeviceName);
            amDevice.intNodeId = 0;
            return amDevice;
        }

        // The license check applies only to computer classes; at the limit a fresh model is
        // returned instead of a created object, and other classes are created without a check.
        if (info.bComputer)
        {
            var actualComputerCount = intuneRepository.GetActualComputerCount();
            var lic = (AssetLicense)activationService.GetModule(1253);
            var licenseLimitForComputers = lic.GetComputerCount();

            if (actualComputerCount >= licenseLimitForComputers)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger()
                    .Warn("A new computer '{Hostname}' hasn't been created (Asset Management license is exceeded).",
                    managedDevice.DeviceName);
                return new MimerexDeviceModel();
            }
            amDevice = intuneRepository.CreateSimpleComputer(classId, ImportedObjectsNodeFolderNodeId, managedDevice.DeviceName, systemPersonId);
        }
        else
        {
            amDevice = intuneRepository.CreateObjectByClass(classId, ImportedObjectsNodeFolderNodeId, systemPersonId);
        }
        
        return amDevice;
    }

    /// <summary>
    /// Adds all mapped kind codes to the class template once, then sets the flag on the cached info
    /// so later devices of the class skip this; the flag lives on the cache object, which is
    /// rebuilt on the next import.
    /// </summary>
    private void CheckTemplateForIntuneDeviceIdProperty(ObjectTypeInfoModel info)
    {
        if (!info.HasTemplateIntuneDeviceProperty)
        {
            var type = info.bComputer ? ManagedDeviceType.Computer : ManagedDeviceType.MobilePhone;
            var intuneProps = string.Join(",", ManagedDeviceModel.PropertyMap[type].Select(x => ((int)x.AmKindCode).ToString()));
            intuneRepository.AddMissingPropsToAmTemplateAndUnify(info.intClassId, intuneProps);
            info.HasTemplateIntuneDeviceProperty = true;
        }
    }

    /// <summary>
    /// A null value is never blacklisted; otherwise the match is exact and case-sensitive.
    /// </summary>
    private bool IsPropertyValueBlacklistedInAm(KindCode kindCode, string? value)
    {
        if (value == null)
        {
            return false;
        }

        var blacklistedValues = GetCachedBlacklistedValuesForKindcode((int)kindCode);
        return blacklistedValues.Any(x => x == value);
    }

    /// <summary>
    /// Cached through CacheUtil under a key per kind code, so the repository is not queried on
    /// every check.
    /// </summary>
    private IEnumerable<string> GetCachedBlacklistedValuesForKindcode(int kindCode)
    {
        var realKey = $"blacklistedValuesForKindCode_{kindCode}";
        return CacheUtil.GetOrCreateCachedItem(realKey, () => GetBlacklistedValuesForKindcode(kindCode), 30);
    }

    /// <summary>
    /// Only BIOS_SN has a class and property pair here, so every other kind code gets an empty
    /// blacklist.
    /// </summary>
    private static readonly Dictionary<int, WbemPropModel> KindToWbemMap = new()
    {
        { (int)KindCode.BIOS_SN, new("BIOS", "SerialNumber") }
    };
    private IEnumerable<string> GetBlacklistedValuesForKindcode(int kindCode)
    {
        KindToWbemMap.TryGetValue(kindCode, out var wbemCtx);
        if (wbemCtx == null)
        {
            return [];
        }

        return intuneRepository.GetBlacklistedValuesForWbemProp(wbemCtx.Name, wbemCtx.Class);
    }


    /// <summary>
    /// Looks up the Intune device id first. Phones then try IMEI and then SerialNo; other devices
    /// try BIOS_SN and then SerialNo unless the serial is blacklisted, and last the hostname, where
    /// the final argument is true only when the serial number is empty.
    /// </summary>
    private MimerexDeviceModel? GetExistingDeviceNode(ManagedDeviceModel managedDevice)
    {
        if (managedDevice.Id == null)
        {
            throw new ArgumentNullException("managedDevice.Id is NULL");
        }

        var amDevice = intuneRepository.GetDeviceNodeByIntuneDeviceId(managedDevice.Id.ToString());

        if (amDevice == null)
        {
            if (managedDevice.DeviceType == ManagedDeviceType.MobilePhone)
            {
                amDevice = intuneRepository.GetDeviceNodeWithoutSNValueByAnotherProperty((int)KindCode.IMEI, managedDevice.Imei, false, false);

                if (amDevice == null)
                {
                    amDevice = intuneRepository.GetDeviceNodeWithoutSNValueByAnotherProperty((int)KindCode.SerialNo, managedDevice.SerialNumber, false, false);
                }
            }
            else
            {
                var isBarred = IsPropertyValueBlacklistedInAm(KindCode.BIOS_SN, managedDevice.SerialNumber);
                if (!isBarred)
                {
                    amDevice = intuneRepository.GetDeviceNodeWithoutSNValueByAnotherProperty((int)KindCode.BIOS_SN, managedDevice.SerialNumber, true, false);

                    if (amDevice == null)
                    {
                        amDevice = intuneRepository.GetDeviceNodeWithoutSNValueByAnotherProperty((int)KindCode.SerialNo, managedDevice.SerialNumber, true, false);
                    }
                }

                if (amDevice == null)
                {
                    amDevice = intuneRepository.GetDeviceNodeWithoutSNValueByAnotherProperty((int)KindCode.HostName, managedDevice.DeviceName, true, string.IsNullOrEmpty(managedDevice.SerialNumber));
                }
            }
        }
        return amDevice;
    }

    /// <summary>
    /// Asks Graph only for the listed fields of devices whose last sync is later than the Unix
    /// epoch, and applies FilterDevices to the paged data.
    /// </summary>
    private async Task<IEnumerable<ManagedDeviceModel>> GetFilteredIntuneDevices(CancellationToken cancellationToken)
    {
        // UtcDateTime with a literal Z gives a UTC timestamp in the form the OData filter expects.
        var timeSelectFilters = $"lastSyncDateTime gt {DateTimeOffset.UnixEpoch.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ}";
        var requestedAttributes = "id,deviceCategoryDisplayName,managedDeviceOwnerType,operatingSystem,lastSyncDateTime,userPrincipalName,complianceState,deviceName,imei,serialNumber";

        var queryOptions = $"$select={Uri.EscapeDataString(requestedAttributes)}&$filter={Uri.EscapeDataString(timeSelectFilters)}";
        var serviceUrl = $"https://graph.microsoft.com/v1.0/deviceManagement/managedDevices?{queryOptions}";

        var devices = await graphApiService.GetGraphPaginatedFilteredData<ManagedDeviceModel>(
            serviceUrl,
            ApplicationType,
            TenantId,
            FilterDevices,
            cancellationToken);
        return devices;
    }
    
    /// <summary>
    /// Reads the provisioning scope setting on every call; a null deserialization result becomes an
    /// empty sequence, and then FilterDevices keeps no device.
    /// </summary>
    private IEnumerable<DeviceScope> GetDeviceScopes()
    {
        return JsonConvert.DeserializeObject<IEnumerable<DeviceScope>>(propertyService.IntuneProvisioningScope) ?? Enumerable.Empty<DeviceScope>();
    }
    
    /// <summary>
    /// A device is kept when at least one scope marked for import has its device type and accepts
    /// both its category and its ownership.
    /// </summary>
    private List<ManagedDeviceModel> FilterDevices(IEnumerable<ManagedDeviceModel> devices)
    {
        var scopes = GetDeviceScopes().Where(scope => scope.Import == true);

        return devices.Where(dev => scopes.Any(s => s.ManagedDeviceType == dev.DeviceType
                                            && ShouldProvisionOfCategory(s, dev.DeviceCategoryDisplayName)
                                            && ShouldProvisionOfOwnership(s, dev.ManagedDeviceOwnerType))).ToList();
    }

    /// <summary>
    /// An empty or missing ownership list accepts every device.
    /// </summary>
    private bool ShouldProvisionOfOwnership(DeviceScope deviceScope, string? ownership)
    {
        //all are supported
        if (deviceScope.Ownership == null || !deviceScope.Ownership.Any())
        {
            return true;
        }

        // Compared after trimming and lowercasing, and a scope value "corporate" also accepts the
        // Intune value "company"; a device with no ownership matches only when the scope list is
        // empty.
        return deviceScope.Ownership.Any(own =>
            own.ToLower().Trim().Equals(ownership?.ToLower().Trim()) ||
            own.ToLower().Trim().Equals("corporate") &&
            string.Equals(ownership?.ToLower().Trim(), "company")
        );
    }

    /// <summary>
    /// Works like the ownership check: an empty list accepts all, and values are trimmed and
    /// compared ignoring case.
    /// </summary>
    private bool ShouldProvisionOfCategory(DeviceScope deviceScope, string? category)
    {
        //all are supported
        if (deviceScope.DeviceCategory == null || !deviceScope.DeviceCategory.Any())
        {
            return true;
        }

        return deviceScope.DeviceCategory.Any(str =>
            str.ToLower().Trim().Equals(category?.ToLower().Trim())
        );
    }

    /// <summary>
    /// Fetches the detail for one device with retries, then reads its first assigned user with a
    /// second call; the user's principal name replaces the deserialized one only when at least one
    /// user comes back.
    /// </summary>
    private async Task<ManagedDeviceModel> GetManagedDeviceDetail(string id, CancellationToken cancellationToken)
    {
        // The $select list is built from every ManagedDeviceModel property that has
        // IntuneFieldAttribute, so adding that attribute to a property adds the field to the
        // request.
        var intuneAttributes = string.Join(",", typeof(ManagedDeviceModel).GetProperties().Where(x => x.CustomAttributes.Any(y => y.AttributeType == typeof(IntuneFieldAttribute))).Select(x => x.Name).ToList());
        var responseString = await Retry.Do(
            async () =>
            {
                var res = await graphApiService.GetGraphApiResponse(
                    $"https://graph.microsoft.com/v1.0/deviceManagement/managedDevices/{id}?$select={intuneAttributes}",
                    ApplicationType,
                    TenantId, cancellationToken);
                return res;
            },
            TimeSpan.FromSeconds(1),
            2,
            (exceptions, _) =>
            {
                if (exceptions.Last() is not HttpRequestException
                    || !retryStatusCodes.Any(code => code == ((HttpRequestException)exceptions.Last()).StatusCode))
                {
                    throw new AggregateException("Exceptions encountered while obtaining device detail: \n" +
                                                    string.Join("\n\n",
                                                        exceptions.Select(ex => ex.Message)),
                                                    exceptions);
                }
            },
            () => logger.LogDebug("Updating device {id} failed. Retrying...", id)
        );

        var device = JsonConvert.DeserializeObject<ManagedDeviceModel>(responseString);

        if (device == null)
        {
            throw new NullReferenceException("Error deserializing ManagedDevice detail.");
        }

        // This call is not wrapped in Retry.Do, so any failure goes straight to the caller, which
        // skips the device.
        responseString = await graphApiService.GetGraphApiResponse(
            $"https://graph.microsoft.com/v1.0/deviceManagement/managedDevices/{id}/users?$top=1",
            ApplicationType,
            TenantId, cancellationToken);

        var users = JsonConvert.DeserializeObject<CommonModel.GraphApi.OData<IEnumerable<IntuneUserModel>>>(responseString);

        if (users != null && users.Value != null && users.Value.Any())
        {
            device.UserPrincipalName = users.Value.First().userPrincipalName;
        }

        return device;
    }

    /// <summary>
    /// Copies an old comma-separated ownership setting into every scope entry, replacing its
    /// Ownership, saves the scope and deletes the old setting. With no current scope it returns
    /// before the delete, so the old setting stays and is tried again on the next construction.
    /// </summary>
    private void ConvertOldSettingsIfExists()
    {
        string scope = intuneRepository.GetOldSettings();
        if (string.IsNullOrEmpty(scope))
        {
            return;
        }

        var origScope = JsonConvert.DeserializeObject<IEnumerable<DeviceScope>>(propertyService.IntuneProvisioningScope);

        if (origScope == null || !origScope.Any())
        {
            return;
        }

        foreach (var scopeItem in origScope)
        {
            // Split keeps the spaces. Example: "corporate, personal" gives "corporate" and "
            // personal", which ShouldProvisionOfOwnership trims before comparing.
            scopeItem.Ownership = scope.Split(',');
        }

        propertyService.IntuneProvisioningScope = JsonConvert.SerializeObject(origScope);

        intuneRepository.DeleteOldSettings();
    }

    /// <summary>
    /// Replaces the whole cache each run; ToDictionary throws if two entries share an intClassId.
    /// </summary>
    private void LoadObjectTypeInfoCache()
    {
        var objectTypeInfoList = intuneRepository.GetAllObjectTypeInfos();
        ObjectTypeInfoDic = objectTypeInfoList.ToDictionary(x => x.intClassId, y => y);
    }

    private Dictionary<KindCode, CommonModel.Database.tblKind> PropertyKindInfoDict = new();
    /// <summary>
    /// Cleared and refilled each run; kinds without a code are left out, and Add throws if two
    /// kinds share a code.
    /// </summary>
    private void LoadPropertyKindInfoCache()
    {
        PropertyKindInfoDict.Clear();
        var propertyKinds = intuneRepository.GetAllSystemPropertyKindsInfo();

        foreach (var kind in propertyKinds)
        {
            if (kind.intKindCode.HasValue)
            {
                PropertyKindInfoDict.Add((KindCode)kind.intKindCode.Value, kind);
            }
        }
    }

}
