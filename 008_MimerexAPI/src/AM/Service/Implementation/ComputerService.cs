/*
 * Resolves which stored computer record an agent or a scan belongs to by trying identifiers in a
 * fixed order, with each later step running only while the id is still 0. Every candidate list
 * from the computer or detection repositories is reduced to one id by the identification service,
 * where 0 means no usable match. The template update loops over all computer templates inside one
 * scope transaction, committing after the loop. The remaining methods compare computer names,
 * check the asset license count or pass straight through to the repository.
 */
using Mimerex.ActivationKey.Modules;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service.Implementation;


internal class ComputerService : ServiceBase, IComputerService
{
    private readonly IDbContext dbContext;
    private readonly IComputerRepository computerRepository;
    private readonly IObjectClassRepository objectClassRepository;
    private readonly IDetectionRepository detectionRepository;
    private readonly IComputerIdentificationService computerIdentificationService;
    private readonly IActivationKeyService activationKeyService;
    private readonly IPropertyRepository propertyRepository;

    public ComputerService(IDbContext dbContext, IComputerRepository computerRepository, IObjectClassRepository objectClassRepository,
        IDetectionRepository detectionRepository, IComputerIdentificationService computerIdentificationService,
        IActivationKeyService activationKeyService,
        IPropertyRepository propertyRepository)
    {
        this.dbContext = dbContext;
        this.computerRepository = computerRepository;
        this.objectClassRepository = objectClassRepository;
        this.detectionRepository = detectionRepository;
        this.computerIdentificationService = computerIdentificationService;
        this.activationKeyService = activationKeyService;
        this.propertyRepository = propertyRepository;
    }


    /// <summary>
    /// Tries the device id, then the BIOS serial, then the MAC addresses, then the host name, so an
    /// earlier key's match is never overridden by a later one. Returns 0 when every key is empty or
    /// none resolves to a single computer.
    /// </summary>
    public async Task<int> GetIdAsync(AgentData agentData, CancellationToken cancellationToken)
    {
        Log.Trace("{AgentData}", agentData);

        int computerId = 0;

        if (!string.IsNullOrEmpty(agentData.MimerexAgentDeviceId))
        {
            var computers = await computerRepository.GetByMimerexAgentDeviceIdAsync(agentData.MimerexAgentDeviceId, cancellationToken);
            computerId = computerIdentificationService.ValidateAndReturnOneId(computers);
        }

        if (computerId == 0 
            && !string.IsNullOrEmpty(agentData.BiosSerialNumber) )
        {
            var computers = await computerRepository.GetByBiosSerialNumberAsync(agentData.BiosSerialNumber, cancellationToken);
            computerId = computerIdentificationService.ValidateAndReturnOneId(computers);
        }

        // When MacAddresses is null, the lifted comparison null > 0 is false, so the step is
        // skipped without a null check.
        if (computerId == 0 && agentData.MacAddresses?.Length > 0)
        {
            computerId = await FindByMacAddressAsync(agentData.MacAddresses, cancellationToken);
        }

        if (computerId == 0 && !string.IsNullOrEmpty(agentData.Hostname))
        {
            // Only the short Hostname gates this step, but the lookup receives both names, and
            // FqdnHostname may itself be empty.
            var computers = await computerRepository.GetByNameAsync(agentData.FqdnHostname, agentData.Hostname, cancellationToken);
            computerId = computerIdentificationService.ValidateAndReturnOneId(computers);
        }

        return computerId;
    }

    public async Task AddMissingPropsToAmTemplateAndUnifyAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");

        // BeginTransaction must precede the loop so all template updates share one transaction.
        // CommitTransaction is reached only if every update finishes without throwing, and the
        // using disposes the scope either way.
        using var scope = dbContext.GetScope();
        scope.BeginTransaction();

        var objectClasses = await computerRepository.GetAllComputerTemplatesAsync(cancellationToken);
        foreach (var oc in objectClasses)
        {
            // The D format writes the enum member as its integer value rather than its name, so
            // the repository receives a numeric string.
            await objectClassRepository.AddMissingPropsToAmTemplateAndUnifyAsync(oc.intClassId, $"{ReferenceData.ObjectClassKind.AmComputer:D}", cancellationToken);
        }

        scope.CommitTransaction();
    }

    /// <summary>
    /// Synchronous counterpart of the method above, with the same transaction scope and order of
    /// steps.
    /// </summary>
    public void AddMissingPropsToAmTemplateAndUnify()
    {
        Log.Trace("");

        using var scope = dbContext.GetScope();
        scope.BeginTransaction();

        var objectClasses = computerRepository.GetAllComputerTemplates();
        foreach (var oc in objectClasses)
        {
            objectClassRepository.AddMissingPropsToAmTemplateAndUnify(oc.intClassId, $"{ReferenceData.ObjectClassKind.AmComputer:D}");
        }

        scope.CommitTransaction();
    }


    public int GetIdOfAutomaticObjectTypeChangeApp()
    {
        Log.Trace("");

        return computerRepository.GetIdOfAutomaticObjectTypeChangeApp();
    }

    public void DisableAutomaticObjectTypeChangeApp(int appId)
    {
        Log.Trace("{AppId}", appId);

        computerRepository.DisableAutomaticObjectTypeChangeApp(appId);
    }

    public string GetAutomaticObjectTypeChangePropertySettings(string propertyName)
    {
        Log.Trace("{PropertyName}", propertyName);

        return computerRepository.GetAutomaticObjectTypeChangePropertySettings(propertyName);
    }


    /// <summary>
    /// Queries the MAC addresses in array order and stops at the first one that resolves to a
    /// positive id. For example, if the first address matches two computers and the service returns
    /// 0 for that list, the second address is tried next. If none resolves, the value from the last
    /// address is returned.
    /// </summary>
    private async Task<int> FindByMacAddressAsync(string[] macAddresses, CancellationToken cancellationToken)
    {
        Log.Trace("{MacAddressesCount}", macAddresses?.Length ?? 0);

        int computerId = 0;
        if (macAddresses != null)
        {
            foreach (var macAddress in macAddresses)
            {
                var computers = await computerRepository.GetByMacAddressAsync(macAddress, cancellationToken);
                computerId = computerIdentificationService.ValidateAndReturnOneId(computers);
                if (computerId > 0)
                {
                    break;
                }
            }
        }

        return computerId;
    }


    /// <summary>
    /// Synchronous resolution for a scan. An existing scan's recorded computer node is preferred
    /// over the agent keys. All agent steps are skipped when AgentData is null, leaving only the
    /// host name lookup.
    /// </summary>
    public ComputerInfo GetComputerInfoByScanInfo(ScanInfo scanInfo)
    {
        Log.Trace("{ScanInfo}", scanInfo);

        var computerNodeId = 0;

        if (scanInfo.AgentData != null)
        {
            if (scanInfo.ScanId != 0)
            {
                // A missing detection record gives null, which the ?? turns into 0, so the agent
                // keys are tried next.
                computerNodeId = detectionRepository.GetDetectById(scanInfo.ScanId)?.lintComputerNodeId ?? 0;
            }

            if (computerNodeId == 0 && !string.IsNullOrEmpty(scanInfo.AgentData.MimerexAgentDeviceId))
            {
                computerNodeId = computerIdentificationService.ValidateAndReturnOneId(computerRepository.GetByMimerexAgentDeviceId(scanInfo.AgentData.MimerexAgentDeviceId));
            }
            if (computerNodeId == 0 && !string.IsNullOrEmpty(scanInfo.AgentData.BiosSerialNumber) )
            {
                computerNodeId = computerIdentificationService.ValidateAndReturnOneId(computerRepository.GetByBiosSerialNumber(scanInfo.AgentData.BiosSerialNumber));
            }
            if (computerNodeId == 0 && scanInfo.AgentData.MacAddresses?.Length > 0)
            {
                computerNodeId = computerIdentificationService.FindByMacAddress(scanInfo.AgentData.MacAddresses);
            }
        }

        // The host name fallback also runs when agent data was present but matched nothing. The
        // final info lookup is called even if the id is still 0.
        if (computerNodeId == 0)
        {
            computerNodeId = detectionRepository.GetComputerNodeIdByHostname(scanInfo.FqdnHostname, scanInfo.ComputerName ?? "");
        }

        return detectionRepository.GetComputerInfoByObjectId(computerNodeId);
    }

    /// <summary>
    /// Compares the computers based on the database data and scan data.
    /// </summary>
    /// <param name="databaseData">The database data.</param>
    /// <param name="scanData">The scan data.</param>
    /// <returns></returns>
    public bool CompareComputers(ComputerInfo databaseData, ComputerInfo scanData)
    {
        if (databaseData == null || scanData == null)
        {
            return false;
        }

        // The setting decides which name is compared: the FQDN when the domain is shown, otherwise
        // the short host name. Case is ignored, so "PC1" and "pc1" are equal.
        if (propertyRepository.AM_ShowDomainInComputerName.Value)
        {
            return string.Equals(databaseData.Fqdn, scanData.Fqdn, StringComparison.OrdinalIgnoreCase);
        }

        return string.Equals(databaseData.Hostname, scanData.Hostname, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether computer was exceeded the license for AM.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if [is computer exceeded the license for AM] [the specified computer node identifier]; otherwise, <c>false</c>.
    /// </returns>
    public bool ComputerExceededMimerexAmLicense(int computerNodeId)
    {
        // The first over-license node id is fetched only when the actual count exceeds the
        // licensed count. The given node counts as over only if its id is strictly greater than
        // that id. Example: licensed 100, actual 105, first over-license id 5000 gives true for
        // 5001 and false for 5000 and 4999.
        int actualCount = detectionRepository.GetActualComputerCount();
        int assetComputerCount = ((AssetLicense)activationKeyService.GetModule(ReferenceData.Module.Asset)).GetComputerCount();

        if (actualCount > assetComputerCount)
        {
            int firstOverLicComputerNodeId = detectionRepository.GetFirstOverLicComputerNodeId(assetComputerCount);
            // A returned id of 0 or less never marks the computer as over the license.
            if (firstOverLicComputerNodeId > 0 && computerNodeId > firstOverLicComputerNodeId)
            {
                return true;
            }
        }

        return false;
    }
}
