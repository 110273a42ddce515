/*
 * Works out which stored computer an agent report or scan refers to by trying identifiers in a
 * fixed order and keeping the first that resolves to a single id. It also adds missing properties
 * to computer templates, reads and disables the automatic object type change app, compares
 * computer names and checks a computer against the asset license count. Repository calls return
 * candidate computers and ValidateAndReturnOneId reduces each list to one id, with 0 treated as
 * not found so the next identifier is tried. The template methods run inside one transaction from
 * the shared context scope, committed only after every template is processed.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service;

internal class ComputerService : ServiceBase, IComputerService
{
    /// <summary>
    /// Supplies the scope whose transaction wraps the template property updates.
    /// </summary>
    private readonly IDbContext _dbContext;
    private readonly IComputerRepository _computerRepository;
    private readonly IObjectClassRepository _objectClassRepository;
    private readonly IDetectionRepository _detectionRepository;
    private readonly IComputerIdentificationService _computerIdentificationService;
    private readonly IActivationKeyService _activationKeyService;
    /// <summary>
    /// Used here only to read the AM_ShowDomainInComputerName setting.
    /// </summary>
    private readonly IPropertyRepository _propertyRepository;

    public ComputerService(
        IDbContext dbContext,
        IComputerRepository computerRepository,
        IObjectClassRepository objectClassRepository,
        IDetectionRepository detectionRepository,
        IComputerIdentificationService computerIdentificationService,
        IActivationKeyService activationKeyService,
        IPropertyRepository propertyRepository)
    {
        _dbContext = dbContext;
        _computerRepository = computerRepository;
        _objectClassRepository = objectClassRepository;
        _detectionRepository = detectionRepository;
        _computerIdentificationService = computerIdentificationService;
        _activationKeyService = activationKeyService;
        _propertyRepository = propertyRepository;
    }

    /// <summary>
    /// Tries the agent device id, then the BIOS serial number, then each MAC address, then the host
    /// name, and each step runs only while result is still 0, so an earlier match wins. For
    /// example, when the device id gives no single computer but the serial number matches one, that
    /// id is returned and no MAC or host name lookup runs. Returns 0 when nothing resolves.
    /// </summary>
    public async Task<int> GetIdAsync(AgentData agentData, CancellationToken cancellationToken)
    {
        Log.Trace("{AgentData}", agentData);
        int result = 0;
        if (!string.IsNullOrEmpty(agentData.MimerexAgentDeviceId))
        {
            var computers = await _computerRepository.GetByMimerexAgentDeviceIdAsync(agentData.MimerexAgentDeviceId, cancellationToken);
            result = _computerIdentificationService.ValidateAndReturnOneId(computers, false);
        }

        if (result == 0 && !string.IsNullOrEmpty(agentData.BiosSerialNumber))
        {
            var computers = await _computerRepository.GetByBiosSerialNumberAsync(agentData.BiosSerialNumber, cancellationToken);
            result = _computerIdentificationService.ValidateAndReturnOneId(computers, false);
        }

        if (result == 0 && agentData.MacAddresses?.Length > 0)
        {
            result = await FindByMacAddressAsync(agentData.MacAddresses, cancellationToken);
        }

        if (result == 0 && !string.IsNullOrEmpty(agentData.Hostname))
        {
            // The step is guarded by Hostname alone, so FqdnHostname is passed on as it is, even
            // if empty.
            var computers = await _computerRepository.GetByHostnameAsync(agentData.FqdnHostname, agentData.Hostname, cancellationToken);
            result = _computerIdentificationService.ValidateAndReturnOneId(computers, false);
        }

        return result;
    }

    public async Task AddMissingPropsToAmTemplateAndUnifyAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");

        using var scope = _dbContext.GetScope();
        // If any template call throws, CommitTransaction is never reached and disposing the scope
        // ends it uncommitted.
        scope.BeginTransaction();

        var computerTemplates = await _computerRepository.GetAllComputerTemplatesAsync(cancellationToken);

        foreach (var computerTemplate in computerTemplates)
        {
            // Every template gets the same kind code, the numeric value of OperatingSystem written
            // as a string.
            await _objectClassRepository.AddMissingPropsToAmTemplateAndUnifyAsync(computerTemplate.intClassId, ((int)Model.Kind.KindCode.OperatingSystem).ToString(), cancellationToken);
        }

        scope.CommitTransaction();
    }

    /// <summary>
    /// Synchronous twin of the async method above, so changes to one should be mirrored in the
    /// other.
    /// </summary>
    public void AddMissingPropsToAmTemplateAndUnify()
    {
        Log.Trace("");

        using var scope = _dbContext.GetScope();
        scope.BeginTransaction();

        var computerTemplates = _computerRepository.GetAllComputerTemplates();
        foreach (var computerTemplate in computerTemplates)
        {
            _objectClassRepository.AddMissingPropsToAmTemplateAndUnify(computerTemplate.intClassId, ((int)Model.Kind.KindCode.OperatingSystem).ToString());
        }

        scope.CommitTransaction();
    }

    public int GetIdOfAutomaticObjectTypeChangeApp()
    {
        Log.Trace("");
        return _computerRepository.GetIdOfAutomaticObjectTypeChangeApp();
    }

    public void DisableAutomaticObjectTypeChangeApp(int appId)
    {
        Log.Trace("{AppId}", appId);
        _computerRepository.DisableAutomaticObjectTypeChangeApp(appId);
    }

    public string GetAutomaticObjectTypeChangePropertySettings(string propertyName)
    {
        Log.Trace("{PropertyName}", propertyName);
        return _computerRepository.GetAutomaticObjectTypeChangePropertySettings(propertyName);
    }

    /// <summary>
    /// Checks MAC addresses in array order and stops at the first that gives a positive id. A MAC
    /// with no match or with several matches leaves result at 0, and the loop moves on. A null
    /// array returns 0.
    /// </summary>
    private async Task<int> FindByMacAddressAsync(string[] macAddresses, CancellationToken cancellationToken)
    {
        Log.Trace("{MacAddressesCount}", macAddresses?.Length ?? 0);
        int result = 0;
        if (macAddresses != null)
        {
            foreach (string macAddress in macAddresses)
            {
                var computers = await _computerRepository.GetByMacAddressAsync(macAddress, cancellationToken);
                result = _computerIdentificationService.ValidateAndReturnOneId(computers, false);
                if (result > 0)
                {
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Order is the computer node of the scan's detection record, device id, BIOS serial, MAC
    /// addresses, then host name. The first four need AgentData, while the host name step runs even
    /// without it and passes an empty string when ComputerName is null. Returns null when no id is
    /// found, otherwise the detection repository's info for that id.
    /// </summary>
    public ComputerInfo GetComputerInfoByScanInfo(ScanInfo scanInfo)
    {
        Log.Trace("{ScanInfo}", scanInfo);
        int objectId = 0;
        if (scanInfo.AgentData != null)
        {
            if (scanInfo.ScanId != 0)
            {
                // A scan id without a detection record gives null here, and ?? turns it into 0 so
                // the later identifiers are tried.
                objectId = _detectionRepository.GetDetectById(scanInfo.ScanId)?.lintComputerNodeId ?? 0;
            }

            if (objectId == 0 && !string.IsNullOrEmpty(scanInfo.AgentData.MimerexAgentDeviceId))
            {
                var computers = _computerRepository.GetByMimerexAgentDeviceId(scanInfo.AgentData.MimerexAgentDeviceId);
                objectId = _computerIdentificationService.ValidateAndReturnOneId(computers, false);
            }

            if (objectId == 0 && !string.IsNullOrEmpty(scanInfo.AgentData.BiosSerialNumber))
            {
                var computers = _computerRepository.GetByBiosSerialNumber(scanInfo.AgentData.BiosSerialNumber);
                objectId = _computerIdentificationService.ValidateAndReturnOneId(computers, false);
            }

            if (objectId == 0 && scanInfo.AgentData.MacAddresses?.Length > 0)
            {
                objectId = _computerIdentificationService.FindByMacAddress(scanInfo.AgentData.MacAddresses);
            }
        }

        if (objectId == 0)
        {
            var computers = _computerRepository.GetByHostname(scanInfo.FqdnHostname, scanInfo.ComputerName ?? "");
            // Host name is the last fallback: several matches give 0 here as well.
            objectId = _computerIdentificationService.ValidateAndReturnOneId(computers);
        }

        if (objectId == 0) return null;

        return _detectionRepository.GetComputerInfoByObjectId(objectId);
    }

    /// <summary>
    /// Returns false when either side is null. The domain display setting chooses between comparing
    /// FQDNs and short host names, both ignoring case, so "PC1" and "pc1" count as equal with the
    /// setting off.
    /// </summary>
    public bool CompareComputers(ComputerInfo databaseData, ComputerInfo scanData)
    {
        if (databaseData == null || scanData == null)
            return false;

        if (_propertyRepository.AM_ShowDomainInComputerName.Value)
        {
            return string.Equals(databaseData.Fqdn, scanData.Fqdn, StringComparison.OrdinalIgnoreCase);
        }
        else
        {
            return string.Equals(databaseData.Hostname, scanData.Hostname, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Only when more computers exist than the license allows does the repository give the node id
    /// of the first computer past the limit. A computer counts as over the license when its node id
    /// is greater than that id. With a limit of 100, 105 computers and a returned id of 500, node
    /// 501 gives true and node 400 gives false. A returned id of 0 or less always gives false.
    /// </summary>
    public bool ComputerExceededMimerexAmLicense(int computerNodeId)
    {
        int allComputersCount = _detectionRepository.GetActualComputerCount();
        var module = (Mimerex.ActivationKey.Modules.AssetLicense)_activationKeyService.GetModule(Mimerex.ActivationKey.MimerexLicenseModul.MIMEREX_AM);
        int computerCount = module.GetComputerCount();
        if (allComputersCount > computerCount)
        {
            int firstOverLicComputerNodeId = _detectionRepository.GetFirstOverLicComputerNodeId(computerCount);
            if ((firstOverLicComputerNodeId > 0) && (computerNodeId > firstOverLicComputerNodeId))
                return true;
        }

        return false;
    }
}
