using System.Data;
using System.Security.Cryptography;
using System.Text;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service;

internal class AutomaticMonitorCreationService(
    IDbContext dbContext,
    IDetectionRepository detectionRepository,
    IObjectPropertyRepository objectPropertyRepository,
    ITenantLogService tenantLogService,
    IPropertyRepository propertyRepository,
    IAutomaticMonitorCreationRepository automaticMonitorCreationRepository,
    IObjectRepository objectRepository,
    IPersonRepository personRepository,
    IObjectClassRepository objectClassRepository)
    : Common.Service.ServiceBase, IAutomaticMonitorCreationService
{
    private readonly IDbContext dbContext = dbContext;
    private readonly IDetectionRepository detectionRepository = detectionRepository;
    private readonly IObjectPropertyRepository objectPropertyRepository = objectPropertyRepository;
    private readonly ITenantLogService tenantLogService = tenantLogService;
    private readonly IPropertyRepository propertyRepository = propertyRepository;
    private readonly IAutomaticMonitorCreationRepository automaticMonitorCreationRepository = automaticMonitorCreationRepository;
    private readonly IObjectRepository objectRepository = objectRepository;
    private readonly IPersonRepository personRepository = personRepository;
    private readonly IObjectClassRepository objectClassRepository = objectClassRepository;

    /// <summary>
    /// These built-in serials are placeholder values reported by monitors, and records are never
    /// created for them.
    /// </summary>
    private static readonly List<string> MonitorSNBlackList = ["0", "1", "null", "value", "Serial Number", "Reserved", "16843009"];

    public async Task EvaluateScanAsync(tblDetect scanData, CancellationToken cancellationToken = default)
    {
        Log.Trace("{ScanId}", scanData.intDetectId);

        // Settings are cached for 10 under a fixed key, so changes saved through SetSettingsAsync
        // may not affect scans until the cached entry is replaced.
        var amcSettings = Utils.CacheUtil.GetOrCreateCachedItem("AutomaticMonitorCreationSettings", () => automaticMonitorCreationRepository.GetSettings(), 10);
        if (amcSettings == null || !amcSettings.IsEnabled) return;

        var computer = objectRepository.GetById(scanData.lintComputerNodeId);
        if (computer == null || computer.IsActive == false) return;

        var scannedMonitors = await detectionRepository.GetActiveMonitorsWbemDataByScanIdAsync(scanData.intDetectId, cancellationToken);
        if (!scannedMonitors.Any()) return;

        // Check scope — if scope is set, only place monitors for computers within scope
        if (!await IsComputerInScopeAsync(amcSettings, computer, cancellationToken)) return;

        // Determine target parent object
        var targetParentObjectId = await GetTargetParentIdAsync(amcSettings, computer, cancellationToken);
        var systemPersonId = personRepository.GetSystem().iPersonId;

        // Localized "ownership" value
        var ownershipCompanyAssignedLocalization = objectPropertyRepository.GetValueListByKindCode(200)
            .First(m => m.KindValueBehaviorId == 0).txtValue;

        var snExceptionListStr = propertyRepository.AutomaticMonitorCreation_SerialNumberDenylist.Value;
        // The configured denylist is comma separated and each entry is trimmed. A blank setting
        // gives an empty list, so only the built-in entries apply.
        var snExceptionList = string.IsNullOrWhiteSpace(snExceptionListStr) ? [] : snExceptionListStr.Split(',').Select(s => s.Trim()).ToList();

        var createdNewMonitors = new List<(string SerialNumber, string UniqueId)>();
        var scanDate = scanData.dteCreated ?? DateTime.UtcNow;

        // All monitors of one scan, together with the template property fix-up, are written in one
        // transaction. If any monitor fails, nothing from this scan is committed.
        using var scope = dbContext.GetScope();
        scope.BeginTransaction();

        // Ensure monitor template has required properties for AMC
        var monitorProperties = EnsureMonitorTemplateProperties();

        foreach (var scannedMonitor in scannedMonitors)
        {
            await EvaluateMonitorAsync(computer, scannedMonitor, targetParentObjectId, systemPersonId,
                ownershipCompanyAssignedLocalization, scanDate, monitorProperties, snExceptionList, createdNewMonitors, cancellationToken);
        }

        if (createdNewMonitors.Count > 0)
        {
            // Entries are joined with " | " into one diagnostics line per computer, and only when
            // at least one monitor was created.
            var monitorInfo = string.Join(" | ", createdNewMonitors.Select(m => $"Serial number: {m.SerialNumber}, Unique Id: {m.UniqueId}"));
            tenantLogService.GetDiagnosticsLogger().Info($"Created {createdNewMonitors.Count} new monitors for computer {computer.txtName} from Automatic monitor creation: {monitorInfo}");
        }

        scope.CommitTransaction();
    }

    private async Task EvaluateMonitorAsync(
        tblNode computer,
        tblWbemObject scannedMonitor,
        int? targetParentObjectId,
        int systemPersonId,
        string ownershipCompanyAssignedLocalization,
        DateTime scanDate,
        IEnumerable<tblKind> monitorProperties,
        List<string> snExceptionList,
        List<(string SerialNumber, string UniqueId)> createdNewMonitors,
        CancellationToken cancellationToken)
    {
        // The unique id is computed before matching because both the single and multi candidate
        // paths compare against it, and it is also written back to the scan data at the end.
        scannedMonitor.UniqueId = GetComputedHashForMonitor(scannedMonitor);

        var assetMonitors = await automaticMonitorCreationRepository.GetMonitorsBySNAsync(scannedMonitor.SerialNumber, computer.intNodeId, cancellationToken);

        var existingMonitor = default(tblNode);
        bool createdNewMonitor = false;

        if (assetMonitors.Any())
        {
            if (assetMonitors.Count() == 1)
            {
                existingMonitor = assetMonitors.First();
                // With one candidate it is reused only if its unique id is blank or equal to the
                // scanned hash. A different non-blank id means another physical monitor with the
                // same serial, so a new record is created instead.
                if (!String.IsNullOrWhiteSpace(existingMonitor.UniqueId) && existingMonitor.UniqueId != scannedMonitor.UniqueId)
                    existingMonitor = null;
            }
            else
            {
                var predicates = new List<Func<tblNode, bool>>
                {
                    m => m.UniqueId == scannedMonitor.UniqueId && m.lintParentId == computer.intNodeId,
                    m => m.UniqueId == scannedMonitor.UniqueId && m.lintParentId == computer.lintParentId,
                    m => string.IsNullOrWhiteSpace(m.UniqueId) && m.lintParentId == computer.intNodeId,
                    m => string.IsNullOrWhiteSpace(m.UniqueId) && m.lintParentId == computer.lintParentId,
                    m => m.lintParentId == computer.intNodeId,
                    m => m.lintParentId == computer.lintParentId,
                    m => m.UniqueId == scannedMonitor.UniqueId,
                    m => string.IsNullOrWhiteSpace(m.UniqueId)
                };

                // Predicates are tried in priority order and the first that matches any candidate
                // wins: same unique id before blank id, and within each the computer itself before
                // the computer's parent. Reordering the list changes which record gets reused when
                // several share a serial number.
                existingMonitor = predicates
                    .Select(predicate => assetMonitors.FirstOrDefault(predicate))
                    .FirstOrDefault(m => m != null);
            }
        }

        if (existingMonitor == null)
        {
            // The denylist is checked only before creating a record. An already matched monitor is
            // still updated even when its serial is on a list.
            if (IsSNBlacklisted(scannedMonitor.SerialNumber, snExceptionList))
                return;

            // The target parent comes from the computer's own id or its parent id. Lookup is only
            // reached for active computers, but if the chosen parent id is null this throws.
            var monitorId = CreateMonitor(targetParentObjectId!.Value, systemPersonId);
            existingMonitor = new tblNode { intNodeId = monitorId };
            createdNewMonitors.Add((scannedMonitor.SerialNumber!, scannedMonitor.UniqueId));
            createdNewMonitor = true;
        }

        await UpdatePropertyValuesAsync(existingMonitor, computer, scannedMonitor, monitorProperties, createdNewMonitor, systemPersonId, ownershipCompanyAssignedLocalization, scanDate, cancellationToken);
        // The computed id is stored back on the scan's WMI object so the scan data and the asset
        // record carry the same hash.
        await detectionRepository.UpdateWbemObjectPropertyAsync(scannedMonitor.intWbemObjectId, "UniqueId", scannedMonitor.UniqueId, cancellationToken);
    }

    // ── Scope / target parent helpers ───────────────────────────────────

    private async Task<bool> IsComputerInScopeAsync(Common.Model.Database.AutomaticMonitorCreation amcSettings, tblNode computer, CancellationToken cancellationToken)
    {
        if (amcSettings.CreateAnywhere) return true;

        var scopeParentIds = await automaticMonitorCreationRepository.GetAmcScopeParentNodeIdsAsync(cancellationToken);
        // An empty scope list means no restriction, the same as CreateAnywhere. The computer is in
        // scope if it descends from any listed parent.
        if (!scopeParentIds.Any()) return true;

        return scopeParentIds.Any(parentId => objectRepository.IsChildOfParent(computer.intNodeId, parentId));
    }

    private async Task<int?> GetTargetParentIdAsync(Common.Model.Database.AutomaticMonitorCreation amcSettings, tblNode computer, CancellationToken cancellationToken)
    {
        var exceptionIds = await automaticMonitorCreationRepository.GetAmcExceptionClassIdsAsync(cancellationToken);
        var isException = exceptionIds.Contains(computer.lintClassId);

        int? targetParentObjectId;
        if (isException)
        {
            // Exception classes invert the placement rule. Normally PlaceAlongside puts the
            // monitor under the computer's parent, but for an excepted class it puts it under the
            // computer itself, and the reverse.
            targetParentObjectId = amcSettings.PlaceAlongside ? computer.intNodeId : computer.lintParentId;
        }
        else
        {
            targetParentObjectId = amcSettings.PlaceAlongside ? computer.lintParentId : computer.intNodeId;
        }

        return targetParentObjectId;
    }

    private bool IsSNBlacklisted(string serialNumber, List<string> snExceptionList)
    {
        // Both lists compare case-insensitively, so "NULL" and "reserved" are rejected as well.
        if (MonitorSNBlackList.Contains(serialNumber, StringComparer.OrdinalIgnoreCase))
            return true;

        if (snExceptionList.Contains(serialNumber, StringComparer.OrdinalIgnoreCase))
            return true;

        return false;
    }

    // ── Create monitor from template ────────────────────────────────────

    private int CreateMonitor(int parentObjectId, int systemPersonId)
    {
        // Monitor template (classId=17), name from template
        return objectRepository.CreateFromTemplate(
            17,
            string.Empty,
            parentObjectId,
            systemPersonId,
            false,
            null,
            DateTime.UtcNow);
    }

    // ── Update properties of existing or new monitor ────────────────────

    private async Task UpdatePropertyValuesAsync(
        tblNode monitor,
        tblNode computer,
        tblWbemObject scannedMonitor,
        IEnumerable<tblKind> monitorProperties,
        bool isNewMonitor,
        int systemPersonId,
        string ownershipCompanyAssignedLocalization,
        DateTime scanDate,
        CancellationToken cancellationToken)
    {
        // KindId throws when the template lacks the kind, so optional kinds are guarded with
        // HasKind. Ownership, MonitorComputerLastScan and LastScanDate are guaranteed by
        // EnsureMonitorTemplateProperties.
        int KindId(Model.Kind.KindCode kc) => monitorProperties.First(s => s.intKindCode == (int)kc).intKindId;
        bool HasKind(Model.Kind.KindCode kc) => monitorProperties.Any(s => s.intKindCode == (int)kc);

        // Get computer name for MonitorComputerLastScan
        string computerName = objectPropertyRepository.GetByKindCode(computer.intNodeId, Common.Model.Database.tblKind.KindCode.HostName)?.ToString();

        if (isNewMonitor)
        {
            // New monitor: unconditional ownership = assigned to company
            objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.Ownership),
                ownershipCompanyAssignedLocalization, true);

            // Computer name reference
            objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.MonitorComputerLastScan),
                computerName, true);

            // Scanned monitor data, only for properties present in the template
            if (!string.IsNullOrWhiteSpace(scannedMonitor.SerialNumber) && HasKind(Model.Kind.KindCode.SerialNo))
                objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.SerialNo), scannedMonitor.SerialNumber, true);

            if (!string.IsNullOrWhiteSpace(scannedMonitor.MonitorManufacturer) && HasKind(Model.Kind.KindCode.Manufacturer))
                objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.Manufacturer), scannedMonitor.MonitorManufacturer, true);

            if (!string.IsNullOrWhiteSpace(scannedMonitor.Caption))
            {
                if (HasKind(Model.Kind.KindCode.Model))
                    objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.Model), scannedMonitor.Caption, true);
                if (HasKind(Model.Kind.KindCode.Name))
                    objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.Name), scannedMonitor.Caption, true);
            }
        }
        else
        {
            var ownershipValue = await automaticMonitorCreationRepository.GetOwnershipValueForObjectAsync(monitor.intNodeId, cancellationToken);
            // Existing monitors get the company ownership only when none is set, so a manually
            // chosen ownership is kept.
            if (ownershipValue == null)
            {
                // No ownership set yet
                objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.Ownership),
                    ownershipCompanyAssignedLocalization, true);
            }

            // Ownership with behavior 2 freezes the last-scan computer name. Every other value,
            // including none, lets it follow the latest scanning computer.
            if (ownershipValue == null || ownershipValue.KindValueBehaviorId != 2)
            {
                objectPropertyRepository.UpdateString(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.MonitorComputerLastScan), computerName, true);
            }
        }

        // monitor.UniqueId is blank for newly created records because the stub object only carries
        // the id, so new monitors always receive the hash here.
        if (String.IsNullOrWhiteSpace(monitor.UniqueId))
        {
            objectRepository.UpdateUniquedId(monitor.intNodeId, scannedMonitor.UniqueId);
        }

        // Always update last scan date
        objectPropertyRepository.UpdateDate(systemPersonId, monitor.intNodeId, KindId(Model.Kind.KindCode.LastScanDate), scanDate, false);
    }

    /// <summary>
    /// Ensures monitor template (classId=17) has required properties for AMC.
    /// Adds missing properties and triggers unify.
    /// Returns the template property kinds list used for UpdatePropertyValuesAsync.
    /// </summary>
    private IEnumerable<tblKind> EnsureMonitorTemplateProperties()
    {
        var monitorProperties = objectPropertyRepository.GetTemplatePropertiesKinds(17);

        var definedKinds = new[]
        {
            Model.Kind.KindCode.Ownership,
            Model.Kind.KindCode.MonitorComputerLastScan,
            Model.Kind.KindCode.LastScanDate
        };

        var defaultKinds = definedKinds
            .Where(kc => !monitorProperties.Any(p => p.intKindCode == (int)kc))
            .ToList();

        // When the template already has every required kind, the list read first is returned and
        // no unify runs.
        if (defaultKinds.Count == 0)
            return monitorProperties;

        // Add missing properties and unify in one step
        objectClassRepository.AddMissingPropsToAmTemplateAndUnify(17, string.Join(",", defaultKinds.Select(kc => ((int)kc).ToString())));

        // Refresh property list after unify
        return objectPropertyRepository.GetTemplatePropertiesKinds(17);
    }

    // ── Settings get/set ────────────────────────────────────────────────

    public async Task<AutomaticMonitorCreationModel> GetSettingsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        var settings = await automaticMonitorCreationRepository.GetSettingsAsync(cancellationToken);
        var model = new AutomaticMonitorCreationModel
        {
            IsEnabled = settings.IsEnabled,
            CreateAnywhere = settings.CreateAnywhere,
            PlaceAlongside = settings.PlaceAlongside,
            ScopeParentNodeIds = [.. await automaticMonitorCreationRepository.GetAmcScopeParentNodeIdsAsync(cancellationToken)],
            ExceptionClassIds = [.. await automaticMonitorCreationRepository.GetAmcExceptionClassIdsAsync(cancellationToken)]
        };

        return model;
    }

    public async Task SetSettingsAsync(AutomaticMonitorCreationModel model, CancellationToken cancellationToken = default)
    {
        Log.Trace("");

        using var scope = dbContext.GetScope();
        scope.BeginTransaction();

        await automaticMonitorCreationRepository.UpdateSettingsAsync(new Common.Model.Database.AutomaticMonitorCreation
        {
            Id = 1,
            IsEnabled = model.IsEnabled,
            CreateAnywhere = model.CreateAnywhere,
            PlaceAlongside = model.PlaceAlongside
        }, cancellationToken);

        // Exception classes and scope parents are replaced inside the same transaction as the
        // flags, so a partial save is never committed.
        await automaticMonitorCreationRepository.SetExceptionClassIdsAsync(model.ExceptionClassIds, cancellationToken);
        await automaticMonitorCreationRepository.SetScopeParentNodeIdsAsync(model.ScopeParentNodeIds, cancellationToken);

        scope.CommitTransaction();
    }

    // ── Active monitor ownership count by type ───────────────────────────

    public async Task<List<ValueTuple<string?, int>>> GetOwnershipCountOnActiveMonitorsByTypeAsync(
        CancellationToken cancellationToken = default)
    {
        Log.Trace("");
        return await automaticMonitorCreationRepository.GetOwnershipCountOnActiveMonitorsByTypeAsync(cancellationToken);
    }

    private string GetComputedHashForMonitor(tblWbemObject monitor)
    {
        return ComputeSha256(monitor.SerialNumber, monitor.MonitorManufacturer, monitor.Caption);
    }

    private static string ComputeSha256(params string?[] values)
    {
        // Values are joined with "|" and null becomes empty, so for example serial "A1",
        // manufacturer null and caption "X" hash the key "A1||X". A null and an empty field
        // therefore give the same id.
        string hashKey = string.Join("|", values.Select(v => v ?? string.Empty));
        // Convert.ToHexString yields 64 uppercase hex characters for a 32 byte SHA-256 digest.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(hashKey)));
    }
}
