/*
 * Handles one SCCM scan request per call of LoadAsync: it reads the configured connections,
 * fetches one due request, and hands both to LoadScanAsync. LoadScanAsync tries the connections in
 * list order until one finds the computer, then passes that open connection to LoadHwAsync or
 * LoadSwAsync by scan kind. Each loader returns a result and a return code, and LoadAsync turns
 * them into the scan's status and log message. The hardware loader runs each reader in the
 * HwClasses table in order, and the software loader merges two SCCM sources before storing.
 * Nothing is shared between calls except the injected repositories and that static table.
 */
using Microsoft.Data.SqlClient;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Detection.Sccm;
using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.AM.Model.Detection.WmiClasses;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Setting;

namespace Mimerex.API.AM.Service;

/// <summary>
/// Loads one due scan request per call from the SCCM databases (SccmConnection of the database
/// kind): finds the computer there, and when SCCM holds a newer inventory than the last loaded
/// scan of that kind, stores its hardware classes (as WMI objects, linked as the scan loader
/// links them) or its installed software (as uninstall entries) under the request.
/// </summary>
internal class SccmService : ServiceBase, ISccmService
{
    /// <summary>
    /// The hardware readers and the WMI class each SCCM inventory view stands for.
    /// </summary>
    private static readonly (string WmiClass, Func<ISccmRepository, SqlConnection, int, CancellationToken, Task<IEnumerable<dynamic>>> Read)[] HwClasses =
    [
        ("Win32_ComputerSystem", (r, c, id, t) => r.GetComputerSystemAsync(c, id, t)),
        ("Win32_OperatingSystem", (r, c, id, t) => r.GetOperatingSystemAsync(c, id, t)),
        ("Win32_BIOS", (r, c, id, t) => r.GetPcBiosAsync(c, id, t)),
        ("Win32_BaseBoard", (r, c, id, t) => r.GetBaseBoardAsync(c, id, t)),
        ("Win32_SystemEnclosure", (r, c, id, t) => r.GetSystemEnclosureAsync(c, id, t)),
        ("Win32_Processor", (r, c, id, t) => r.GetProcessorAsync(c, id, t)),
        ("Win32_PhysicalMemory", (r, c, id, t) => r.GetPhysicalMemoryAsync(c, id, t)),
        ("Win32_PhysicalMemoryArray", (r, c, id, t) => r.GetPhysicalMemoryArrayAsync(c, id, t)),
        ("Win32_DiskDrive", (r, c, id, t) => r.GetDiskAsync(c, id, t)),
        ("Win32_DiskPartition", (r, c, id, t) => r.GetPartitionAsync(c, id, t)),
        ("Win32_LogicalDisk", (r, c, id, t) => r.GetLogicalDiskAsync(c, id, t)),
        ("Win32_PhysicalMedia", (r, c, id, t) => r.GetPhysicalMediaAsync(c, id, t)),
        ("Win32_Volume", (r, c, id, t) => r.GetVolumeAsync(c, id, t)),
        ("Win32_EncryptableVolume", (r, c, id, t) => r.GetEncryptableVolumeAsync(c, id, t)),
        ("Win32_NetworkAdapter", (r, c, id, t) => r.GetNetworkAdapterAsync(c, id, t)),
        ("Win32_NetworkAdapterConfiguration", (r, c, id, t) => r.GetNetworkAdapterConfigurationAsync(c, id, t)),
        ("Win32_VideoController", (r, c, id, t) => r.GetVideoControllerAsync(c, id, t)),
        ("Win32_PnPEntity", (r, c, id, t) => r.GetPnPDeviceDriverAsync(c, id, t)),
        ("Win32_POTSModem", (r, c, id, t) => r.GetModemDeviceAsync(c, id, t)),
        ("Win32_Keyboard", (r, c, id, t) => r.GetKeyboardDeviceAsync(c, id, t)),
        ("Win32_PointingDevice", (r, c, id, t) => r.GetPointingDeviceAsync(c, id, t)),
        ("Win32_CDROMDrive", (r, c, id, t) => r.GetCdromAsync(c, id, t)),
        ("Win32_SoundDevice", (r, c, id, t) => r.GetSoundDeviceAsync(c, id, t)),
        ("Win32_SerialPort", (r, c, id, t) => r.GetSerialPortAsync(c, id, t)),
        ("Win32_ParallelPort", (r, c, id, t) => r.GetParallelPortAsync(c, id, t)),
        ("Win32_USBController", (r, c, id, t) => r.GetUsbControllerAsync(c, id, t)),
        ("Win32_1394Controller", (r, c, id, t) => r.Get1394ControllerAsync(c, id, t)),
        ("Win32_PCMCIAController", (r, c, id, t) => r.GetPcmciaControllerAsync(c, id, t)),
        ("Win32_SCSIController", (r, c, id, t) => r.GetScsiControllerAsync(c, id, t)),
        ("Win32_IDEController", (r, c, id, t) => r.GetIdeControllerAsync(c, id, t)),
        ("Win32_FloppyController", (r, c, id, t) => r.GetFloppyControllerAsync(c, id, t)),
        ("Win32_Bus", (r, c, id, t) => r.GetBusAsync(c, id, t)),
        ("Win32_PowerSupply", (r, c, id, t) => r.GetPowerSupplyAsync(c, id, t)),
        ("Win32_Printer", (r, c, id, t) => r.GetPrinterDeviceAsync(c, id, t)),
        ("WmiMonitorID", (r, c, id, t) => r.GetWmiMonitorIdAsync(c, id, t)),
        ("WmiMonitorBasicDisplayParams", (r, c, id, t) => r.GetWmiMonitorBasicDisplayParamsAsync(c, id, t)),
        ("Win32_DesktopMonitor", (r, c, id, t) => r.GetDesktopMonitorAsync(c, id, t)),
    ];

    /// <summary>
    /// Its calls that take a SqlConnection read the SCCM database; the rest (connections, requests,
    /// device id, last created date, hardware relations) take no connection.
    /// </summary>
    private readonly ISccmRepository sccmRepository;
    /// <summary>
    /// Receives everything written for the scan here: stored classes and uninstall rows, detect
    /// date, status, messages, and the undo after a failed import.
    /// </summary>
    private readonly IDetectionRepository detectionRepository;
    /// <summary>
    /// Used only after new data was imported, to recalculate the SCCM scanner property lockout of
    /// the computer.
    /// </summary>
    private readonly IScanService scanService;

    public SccmService(ISccmRepository sccmRepository, IDetectionRepository detectionRepository, IScanService scanService)
    {
        this.sccmRepository = sccmRepository;
        this.detectionRepository = detectionRepository;
        this.scanService = scanService;
    }

    /// <summary>
    /// At most one request is handled per call, so the caller has to call this repeatedly to work
    /// through the queue. Connections with a blank connection string are dropped before a request
    /// is fetched, so with none left the method returns without touching any request.
    /// </summary>
    public async Task LoadAsync(MimerexServiceSettings settings, CancellationToken cancellationToken)
    {
        Log.Trace("");

        var connections = (await sccmRepository.GetConnectionsAsync(cancellationToken)).Where(c => !string.IsNullOrWhiteSpace(c.ConnectionString)).ToList();
        if (connections.Count == 0)
        {
            return;
        }

        // The two minute settings from the service settings go to the repository that picks the
        // request; the Failed statuses set below for ComputerNotFound and Error depend on those
        // waits to make the scan due again.
        var request = await sccmRepository.GetOneFreeScanRequestAsync(settings.DetAfterPcOffMinutes, settings.DetAfterErrorMinutes, cancellationToken);
        // An automatic request for a computer whose own agent reports is left to that agent.
        if (request == null || request.WaitingForAutonomousAgent)
        {
            return;
        }

        // Read once and used only as the person recorded on the messages stored below.
        int personId = ProviderSetting.ApplicationContextProvider.GetCurrentPersonId();
        // A Cancelled result has no case in the switch, so the scan's status and messages are left
        // as they were; a loader that was cancelled mid-import has already undone its stored data.
        var (result, code) = await LoadScanAsync(request, connections, cancellationToken);
        Log.Info("SCCM scan {ScanId} of {ComputerName}: {Result} ({Code})", request.ScanId, request.ComputerName, result, code);

        switch (result)
        {
            // The loader has already set the scan to Imported; this only plans the evaluation of
            // the scan and recalculates the lockout for the computer.
            case SccmScanResultKind.NewDataAcquired:
                detectionRepository.PlanDetectionEvaluation(request.ScanId);
                scanService.RecalculateSccmScannerPropertyLockout(request.ComputerId);
                break;
            case SccmScanResultKind.NoChanges:
            case SccmScanResultKind.NoDataAvailable:
                // Nothing newer in SCCM: the request is done without data.
                detectionRepository.StoreMessage(request.ScanId, DateTime.UtcNow, (int)Model.Log.Kind.Info, code.ToString(), personId);
                // The message text is the return code's name, e.g. NoHWChanges; both times are
                // UTC.
                detectionRepository.UpdateImportedDateAndStatusOnScan(request.ScanId, DateTime.UtcNow, Detection.Status.Finished);
                break;
            case SccmScanResultKind.ComputerNotFound:
                // Tried again after the "computer off" wait.
                detectionRepository.UpdateDetectStatus(request.ScanId, (int)DetectStatusCode.Failed);
                detectionRepository.StoreMessage(request.ScanId, DateTime.UtcNow, (int)Model.Log.Kind.ComputerOff, code.ToString(), personId);
                break;
            case SccmScanResultKind.Error:
                // Tried again after the error wait.
                detectionRepository.UpdateDetectStatus(request.ScanId, (int)DetectStatusCode.Failed);
                detectionRepository.StoreMessage(request.ScanId, DateTime.UtcNow, (int)Model.Log.Kind.Error, code.ToString(), personId);
                break;
        }
    }

    /// <summary>
    /// The first connection that passes the test and finds the computer decides the outcome, so
    /// later connections are not tried, even when that load ends in NoChanges or Error.
    /// </summary>
    private async Task<(SccmScanResultKind, SccmScanReturnCode)> LoadScanAsync(SccmScanRequest request, List<SccmConnection> connections, CancellationToken cancellationToken)
    {
        bool anyConnected = false;
        foreach (var connection in connections)
        {
            // Cancellation is checked only between connections; inside one, the token goes to the
            // open and repository calls.
            if (cancellationToken.IsCancellationRequested)
            {
                return (SccmScanResultKind.Cancelled, SccmScanReturnCode.Cancelled);
            }

            try
            {
                // The connection is disposed at the end of each pass, whether the pass continues,
                // returns or throws.
                await using var sqlCon = new SqlConnection(connection.ConnectionString);
                await sqlCon.OpenAsync(cancellationToken);
                // A connection that opens but fails this test does not count as connected.
                if (!await sccmRepository.TestSccmConnectionAsync(sqlCon, cancellationToken))
                {
                    continue;
                }

                anyConnected = true;
                int resourceId = await sccmRepository.FindComputerAsync(sqlCon, request.ComputerName, cancellationToken);
                // A resource id of 0 means this SCCM database does not know the computer name, so
                // the next connection is tried.
                if (resourceId == 0)
                {
                    continue;
                }

                // The SCCM resource id is stored on the computer before loading, so it is kept
                // even when the load finds no newer data or fails.
                await sccmRepository.UpdateSccmDeviceIdAsync(request.ComputerId, resourceId, cancellationToken);
                // Any scan kind other than Hardware is loaded as software.
                return request.ScanKind == (int)Detection.Kind.Hardware
                    ? await LoadHwAsync(request, sqlCon, resourceId, cancellationToken)
                    : await LoadSwAsync(request, sqlCon, resourceId, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Only cancellation ends the loop from here; any other exception from opening,
                // testing, finding or the device-id update is logged and the next connection is
                // tried.
                return (SccmScanResultKind.Cancelled, SccmScanReturnCode.Cancelled);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SCCM connection {ConnectionId} failed for scan {ScanId}.", connection.id, request.ScanId);
            }
        }

        // E.g. connection 1 throws on open and connection 2 connects but does not know the
        // computer: the result is ComputerNotFound, since one connection worked; had both thrown,
        // it would be Error with ConnectionFailed.
        return anyConnected
            ? (SccmScanResultKind.ComputerNotFound, SccmScanReturnCode.PCNotFound)
            : (SccmScanResultKind.Error, SccmScanReturnCode.ConnectionFailed);
    }

    private async Task<(SccmScanResultKind, SccmScanReturnCode)> LoadHwAsync(SccmScanRequest request, SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
    {
        // A null date means SCCM holds no hardware inventory for the resource.
        var sccmDate = await sccmRepository.GetLastHWScanCreatedDateAsync(sqlCon, resourceId, cancellationToken);
        if (sccmDate == null)
        {
            return (SccmScanResultKind.NoDataAvailable, SccmScanReturnCode.NoHWScan);
        }

        // An SCCM date equal to the last loaded one counts as no change: e.g. both at 10:00 gives
        // NoChanges, and only a later SCCM date leads to an import.
        if (sccmDate.Value <= await sccmRepository.GetLastCreatedDateAsync(request.ComputerId, request.ScanId, request.ScanKind, cancellationToken))
        {
            return (SccmScanResultKind.NoChanges, SccmScanReturnCode.NoHWChanges);
        }

        try
        {
            // One SCCM query per table entry, in table order; every row returned becomes one
            // stored object of that WMI class under the scan.
            foreach (var (wmiClass, read) in HwClasses)
            {
                // Throwing here rather than returning sends cancellation to the catch below, which
                // undoes the classes already stored.
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var row in await read(sccmRepository, sqlCon, resourceId, cancellationToken))
                {
                    WmiClassBase.StoreClassToDb(wmiClass, request.ScanId, ToWmiProperties(row), detectionRepository, Log);
                }
            }

            // Relations are built only once all classes of the scan are stored.
            await sccmRepository.InsertHwRelationsAsync(request.ScanId, cancellationToken);
            detectionRepository.UpdateWbemObjectDescriptions(request.ScanId);
            // The detect date is SCCM's inventory date, not the import time, so the next
            // comparison above is made against it.
            detectionRepository.UpdateDetect(request.ScanId, (Detection.Method)Model.DetectionMethod.Type.MSSccm, sccmDate.Value);
            detectionRepository.UpdateImportedDateAndStatusOnScan(request.ScanId, DateTime.UtcNow, Detection.Status.Imported);
            return (SccmScanResultKind.NewDataAcquired, SccmScanReturnCode.OK);
        }
        catch (OperationCanceledException)
        {
            // Any failure after the first write undoes the scan's loaded detection data, so a
            // half-stored hardware set is never left marked as imported.
            detectionRepository.UndoLoadDetection(request.ScanId);
            return (SccmScanResultKind.Cancelled, SccmScanReturnCode.Cancelled);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SCCM hardware import of scan {ScanId} failed.", request.ScanId);
            detectionRepository.UndoLoadDetection(request.ScanId);
            return (SccmScanResultKind.Error, SccmScanReturnCode.ImportHWFailed);
        }
    }

    private async Task<(SccmScanResultKind, SccmScanReturnCode)> LoadSwAsync(SccmScanRequest request, SqlConnection sqlCon, int resourceId, CancellationToken cancellationToken)
    {
        // Same date checks as the hardware loader, against SCCM's last software inventory.
        var sccmDate = await sccmRepository.GetLastSWScanCreatedDateAsync(sqlCon, resourceId, cancellationToken);
        if (sccmDate == null)
        {
            return (SccmScanResultKind.NoDataAvailable, SccmScanReturnCode.NoSWScan);
        }

        if (sccmDate.Value <= await sccmRepository.GetLastCreatedDateAsync(request.ComputerId, request.ScanId, request.ScanKind, cancellationToken))
        {
            return (SccmScanResultKind.NoChanges, SccmScanReturnCode.NoSWChanges);
        }

        try
        {
            // Entries of both SCCM sources are grouped by signature in this one map before
            // anything is written.
            var entries = new Dictionary<string, List<RegistryEntity>>();
            foreach (var row in await sccmRepository.GetInstalledSoftwareAsync(sqlCon, resourceId, cancellationToken))
            {
                var p = ToWmiProperties(row);
                // The key is the software code, else the product name, else an empty string; the
                // SetValue names are those of uninstall-key values.
                var entity = new RegistryEntity(Value(p, "SoftwareCode") ?? Value(p, "ProductName") ?? string.Empty, DetectionRegValue.KeyType.Uninstall);
                entity.SetValue("displayname", Value(p, "ProductName"));
                entity.SetValue("displayversion", Value(p, "ProductVersion"));
                entity.SetValue("publisher", Value(p, "Publisher"));
                entity.SetValue("language", Value(p, "Language"));
                entity.SetValue("versionmajor", Value(p, "VersionMajor"));
                entity.SetValue("versionminor", Value(p, "VersionMinor"));
                entity.SetValue("installdate", Value(p, "InstallDate"));
                entity.SetValue("installlocation", Value(p, "InstalledLocation"));
                entity.SetValue("installsource", Value(p, "InstallSource"));
                entity.SetValue("productid", Value(p, "ProductID"));
                entity.SetValue("systemcomponent", Value(p, "OsComponent"));
                Add(entries, entity);
            }

            foreach (var row in await sccmRepository.GetAddRemoveProgramsAsync(sqlCon, resourceId, cancellationToken))
            {
                var p = ToWmiProperties(row);
                // Add/remove-program rows use ProdID, else DisplayName, and fill fewer values than
                // installed-software rows.
                var entity = new RegistryEntity(Value(p, "ProdID") ?? Value(p, "DisplayName") ?? string.Empty, DetectionRegValue.KeyType.Uninstall);
                entity.SetValue("displayname", Value(p, "DisplayName"));
                entity.SetValue("displayversion", Value(p, "Version"));
                entity.SetValue("publisher", Value(p, "Publisher"));
                entity.SetValue("installdate", Value(p, "InstallDate"));
                entity.SetValue("productid", Value(p, "ProdID"));
                Add(entries, entity);
            }

            // Storing starts only after both sources are read, so a read failure leaves nothing to
            // undo beyond what the catch handles.
            StoreRegUninstalls(request.ScanId, entries, cancellationToken);
            detectionRepository.UpdateDetect(request.ScanId, (Detection.Method)Model.DetectionMethod.Type.MSSccm, sccmDate.Value);
            detectionRepository.UpdateImportedDateAndStatusOnScan(request.ScanId, DateTime.UtcNow, Detection.Status.Imported);
            return (SccmScanResultKind.NewDataAcquired, SccmScanReturnCode.OK);
        }
        catch (OperationCanceledException)
        {
            detectionRepository.UndoLoadDetection(request.ScanId);
            return (SccmScanResultKind.Cancelled, SccmScanReturnCode.Cancelled);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SCCM software import of scan {ScanId} failed.", request.ScanId);
            detectionRepository.UndoLoadDetection(request.ScanId);
            return (SccmScanResultKind.Error, SccmScanReturnCode.ImportSWFailed);
        }
    }

    /// <summary>
    /// Entries with equal CsvSignature share one list, and later one stored row: e.g. the same
    /// product reported by both sources gives one list of two.
    /// </summary>
    private static void Add(Dictionary<string, List<RegistryEntity>> entries, RegistryEntity entity)
    {
        var signature = entity.CsvSignature;
        if (!entries.TryGetValue(signature, out var list))
        {
            entries[signature] = list = [];
        }
        list.Add(entity);
    }

    /// <summary>
    /// As the scan loader stores uninstall keys: rows already stored (same signature and hash)
    /// are reused, the others stored once per signature; each entry links to its row.
    /// </summary>
    private void StoreRegUninstalls(int scanId, Dictionary<string, List<RegistryEntity>> entries, CancellationToken cancellationToken)
    {
        // With no entries, no hash lookup or write happens.
        if (entries.Count == 0)
        {
            return;
        }

        var ids = new Dictionary<string, long>();
        // Only the first entity's hash of each group is looked up; a row found counts as a match
        // only when its signature is in the map and the hashes are equal.
        foreach (var item in detectionRepository.GetRegUninstallEntitiesByHashes([.. entries.Values.Select(x => x.First().Hash)]))
        {
            if (entries.TryGetValue(item.CsvSignature, out var list) && list.First().IsHashEqual(item.Hash))
            {
                ids[item.CsvSignature] = item.Id;
            }
        }

        foreach (var (signature, list) in entries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!ids.TryGetValue(signature, out var id))
            {
                // A group with no matching row stores its first entity once, and the id returned
                // serves the whole group.
                id = list.First().StoreRegUninstall(detectionRepository);
            }

            foreach (var entity in list)
            {
                // Each entity of the group, duplicates included, gets its own link from the scan
                // to the shared row.
                entity.StoreDetRegUninstall(id, scanId, detectionRepository);
            }
        }
    }

    /// <summary>
    /// SCCM's inventory columns carry a trailing 0 after the WMI property name (Caption0).
    /// </summary>
    private static Dictionary<string, object> ToWmiProperties(dynamic row)
    {
        // Case-insensitive keys, so a lookup such as "ProductName" finds the column whatever case
        // SCCM returns.
        var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, value) in (IDictionary<string, object>)row)
        {
            // Any name ending in '0' loses that character (Caption0 becomes Caption); others are
            // kept. If two names end up as the same key, the later column wins.
            properties[name.EndsWith('0') ? name[..^1] : name] = value;
        }
        return properties;
    }

    /// <summary>
    /// Returns null both for a missing column and for a null value, which lets the ?? chains above
    /// fall through to the next name.
    /// </summary>
    private static string? Value(Dictionary<string, object> properties, string name)
        => properties.TryGetValue(name, out var value) && value != null ? value.ToString() : null;
}
