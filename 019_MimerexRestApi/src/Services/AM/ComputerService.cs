/*
 * Resolves the computer object that an agent report belongs to, and can create one if none exists.
 * Find maps the REST agent data to the API model and asks Agent.GetComputerIdAsync first. A result
 * of 0 falls back to a hostname lookup, where GetByNameAsync returns null or the single usable
 * record. Only a ComputerNotFound outcome, with AssetManagement_Agent_CreateNewComputers switched
 * on, leads to CreateAsync. CreateAsync builds the folder, an optional computer-set object, the
 * computer and its properties inside one transaction, then sends webhook notifications after the
 * commit. Hidden or ambiguous hostname matches reach the caller as AgentScanException.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Model.Detection;
using static Mimerex.API.AM.Model.ObjectRight;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Mappers.AM;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObjectType = Mimerex.API.AM.ObjectType;
using IComputerService = Mimerex.RestApi.Services.AM.Interfaces.IComputerService;
using IPropertyRepository = Mimerex.RestApi.Repositories.AM.Interfaces.IPropertyRepository;

using Agent = Mimerex.API.Internal.Agent;
namespace Mimerex.RestApi.Services.AM;

/// <summary>
/// Keeps the repositories used for hostname lookup, template-based object creation, template
/// property reads and scan planning; the only state is these injected references.
/// </summary>
public class ComputerService : BaseService, IComputerService
{
    private IComputerRepository computerRepository;
    private Mimerex.RestApi.Repositories.AM.Interfaces.IObjectRepository objectRepository;
    private IPropertyRepository propertyRepository;
    private IDetectionRepository detectionRepository;

    public ComputerService(IComputerRepository computerRepository, Mimerex.RestApi.Repositories.AM.Interfaces.IObjectRepository objectRepository, IPropertyRepository propertyRepository, IDetectionRepository detectionRepository)
    {
        this.computerRepository = computerRepository;
        this.objectRepository = objectRepository;
        this.propertyRepository = propertyRepository;
        this.detectionRepository = detectionRepository;
    }

    /// <summary>
    /// Returns 0 in two cases: the hostname is empty, or no computer is found while automatic
    /// creation is switched off.
    /// </summary>
    public async Task<int> Find(Models.AM.AgentData agentData, CancellationToken cancellationToken)
    {
        var agentDataApimodel = AgentDataMapper.ToApiAgentData(agentData);

        int computerId = await Agent.GetComputerIdAsync(agentDataApimodel, cancellationToken);

        // 0 from the agent lookup means no computer matched the agent's identity, so the hostname
        // path is tried.
        if (computerId == 0)
        {
            computerId = await FindOrCreateByNameAsync(agentDataApimodel, cancellationToken);
        }

        return computerId;
    }

    /// <summary>
    /// An empty Hostname skips the lookup and returns 0, and so does a missing computer when
    /// creation is disabled; other AgentScanException types are not caught here.
    /// </summary>
    private async Task<int> FindOrCreateByNameAsync(API.AM.Model.Detection.AgentData data, CancellationToken cancellationToken)
    {
        int computerId = 0; 

        if (!string.IsNullOrEmpty(data.Hostname))
        {
            try
            {
                computerId = await FindByNameAsync(data, cancellationToken);
            }
            catch (AgentScanException ex) when (ex.ExceptionType == AgentScanException.Type.ComputerNotFound)
            {
                if (DbProperty.AssetManagement_Agent_CreateNewComputers)
                {
                    computerId = await CreateAsync(data, cancellationToken);
                }
            }
        }

        return computerId;
    }

    /// <summary>
    /// Both the FQDN and the short hostname go to the lookup; AM_ShowDomainInComputerName only
    /// chooses which of them appears in the error messages.
    /// </summary>
    private async Task<int> FindByNameAsync(API.AM.Model.Detection.AgentData data, CancellationToken cancellationToken)
    {
        var computer = await GetByNameAsync(data.FqdnHostname, data.Hostname, cancellationToken);

        var hostname = data.Hostname;

        if (DbProperty.AM_ShowDomainInComputerName)
        {
            hostname = data.FqdnHostname;
        }

        if (computer == null)
        {
            throw new AgentScanException(AgentScanException.Type.ComputerNotFound, $"Computer with the hostname {hostname} not found.", nameof(FindByNameAsync));
        }

        // This check catches a hidden computer that is the only match, because GetByNameAsync
        // returns a lone non-discarded record without checking Hidden.
        if (computer.Hidden)
        {
            throw new AgentScanException(AgentScanException.Type.ComputerHidden, $"Computer with the hostname {hostname} is hidden or in the Recycle bin.", nameof(FindByNameAsync));
        }

        return computer.ObjectId;
    }

    /// <summary>
    /// Selection rules: no records gives null; exactly one non-discarded record is returned as is;
    /// otherwise null, hidden and discarded records are dropped. For example, three records (one
    /// hidden, one discarded, one active) give the active one, and two active records throw
    /// MoreComputersFound.
    /// </summary>
    private async Task<Computer> GetByNameAsync(string fqdnHostname, string hostname, CancellationToken cancellationToken)
    {
        var computers = await computerRepository.GetByHostnameAsync(fqdnHostname, hostname, cancellationToken);

        if (computers == null || !computers.Any())
        {
            return null;
        }

        if(computers.Count() == 1 && !computers.First().Discarded)
        {
            return computers.First();
        }

        // A single discarded record also reaches this filter, is removed, and leads to a null
        // result.
        computers = computers.Where(s => s != null && !s.Hidden && !s.Discarded);

        if (!computers.Any())
        {
            return null;
        }

        if (computers.Count() > 1)
        {
            var hn = hostname;

            if (DbProperty.AM_ShowDomainInComputerName)
            {
                hn = fqdnHostname;
            }

            throw new AgentScanException(AgentScanException.Type.MoreComputersFound, $"More than one computer with the hostname {hn} was found in the database.", nameof(GetByNameAsync));
        }

        return computers.First();
    }

    /// <summary>
    /// In case of no Computers already present in database, create a new one
    /// </summary>
    /// <returns>ObjectId of created computer</returns>
    private async Task<int> CreateAsync(API.AM.Model.Detection.AgentData data, CancellationToken cancellationToken)
    {
        // Repeats the caller's hostname check so that a direct call fails with ComputerNotCreated
        // rather than creating an unnamed object.
        if (string.IsNullOrEmpty(data.Hostname))
        {
            throw new AgentScanException(AgentScanException.Type.ComputerNotCreated, $"Computer was not created, missing hostname.", nameof(CreateAsync));
        }

        int objectId = 0;
        // compName is used for the computer-set object, the computer object, its ObjectName
        // property and the failure message.
        var compName = data.Hostname;

        if (DbProperty.AM_ShowDomainInComputerName)
        {
            compName = data.FqdnHostname;
        }

        // Every database write below shares this transaction; webhooks are sent only after
        // CommitTransaction.
        using (var scope = MimerexContext.GetConnectionScope())
        {
            scope.BeginTransaction();

            // Collects the ids of the folder, computer set and computer that this call created, so
            // each can be announced once the commit has happened.
            var createdObjectIds = new List<int>();
            var folder = await computerRepository.FindOrCreateFolderForNewComputersAsync(cancellationToken);

            if (folder != null)
            {
                // An existing folder is reused and not reported; only a folder created by this
                // call is added.
                if (folder.NewlyCreated)
                {
                    createdObjectIds.Add(folder.Id);
                }

                // A folder id of 0 or less skips all creation, so objectId stays 0 and
                // ComputerNotCreated is thrown after the commit.
                if (folder.Id > 0)
                {
                    // Determine computer class
                    var computerClassId = ObjectType.GetDeviceTypeId(data.Hostname, data.Model, data.ChassisTypeId);

                    // 0 means no device type was derived from the hostname, model and chassis
                    // type, so the configured default computer class is used.
                    if (computerClassId == 0)
                    {
                        computerClassId = DbProperty.AMDefaultComputerClass;
                    }

                    var computerSetTemplateId = await computerRepository.GetComputerSetTemplateIdAsync(computerClassId, cancellationToken);

                    // When the class has a computer-set template, a set object named after the
                    // computer is created in the folder, and folder.Id is overwritten so that the
                    // computer is created inside that set.
                    if (computerSetTemplateId > 0)
                    {
                        // Create computer sets folder
                        folder.Id = await objectRepository.CreateByTemplateAsync(folder.Id, compName, (int)Class.ClassCode.clcComputerSet, cancellationToken, computerSetTemplateId);
                        createdObjectIds.Add(folder.Id);
                    }

                    // Create computer
                    objectId = await objectRepository.CreateByTemplateAsync(folder.Id, compName, computerClassId, cancellationToken);

                    // Set computer name
                    API.AM.ObjectProperty.Update(objectId, tblKind.KindCode.ObjectName, compName);

                    if (objectId > 0)
                    {
                        // Reads the template property kinds once; every presence check below uses
                        // this list.
                        var objectProperties = await propertyRepository.GetTemplatePropertiesKindsFromObject(objectId, cancellationToken);

                        if (!string.IsNullOrEmpty(data.MimerexAgentDeviceId))
                        {
                            // Create MimerexAgentDeviceID property if it does not exist and Unify it
                            if (!objectProperties.Any(s => s.intKindCode == (int)tblKind.KindCode.MimerexAgentDeviceID))
                            {
                                await Agent.AddMissingPropsToAmTemplateAndUnifyAsync(cancellationToken);
                            }

                            // Set value of MimerexAgentDeviceID property
                            API.AM.ObjectProperty.Update(objectId, tblKind.KindCode.MimerexAgentDeviceID, data.MimerexAgentDeviceId);
                        }

                        if (!string.IsNullOrEmpty(data.BiosSerialNumber))
                        {
                            // Set value BIOS Serial Number to the Serial Number property if the Computer has the Serial Number property
                            if (objectProperties.Any(s => s.intKindCode == (int)tblKind.KindCode.ComputerSerialNr))
                            {
                                API.AM.ObjectProperty.Update(objectId, tblKind.KindCode.ComputerSerialNr, data.BiosSerialNumber);
                            }     
                        }

                        if (data.MacAddresses != null && data.MacAddresses.Length > 0)
                        {
                            // Set value MAC Addresses to the Network MAC Addresses property if the Computer has the Network MAC Addresses property
                            if (objectProperties.Any(s => s.intKindCode == (int)tblKind.KindCode.ComputerMacAddresses))
                            {
                                // Addresses are joined with ';', so two addresses a and b are
                                // stored as "a;b".
                                var macs = string.Join(";", data.MacAddresses);
                                API.AM.ObjectProperty.Update(objectId, tblKind.KindCode.ComputerMacAddresses, macs);
                            }
                        }

                        if (!string.IsNullOrEmpty(data.Model))
                        {
                            // Set value Computer Model to a property in the Computer if the Computer has a Model property
                            if (objectProperties.Any(s => s.intKindCode == (int)tblKind.KindCode.ComputerModel))
                            {
                                API.AM.ObjectProperty.Update(objectId, tblKind.KindCode.ComputerModel, data.Model);
                            }
                        }

                        // Runs after all property values are written, then plans scans for the new
                        // computer; the id is passed as a string.
                        await propertyRepository.CalculateRequiredPropertyAlertAsync(objectId.ToString(), cancellationToken, false);
                        await detectionRepository.PlanScansForComputer(objectId, cancellationToken);

                        // The computer id is added last, so notifications go out in the order
                        // folder, set, computer.
                        createdObjectIds.Add(objectId);
                    }
                }
            }

            // The commit runs even when nothing was created, for example when folder is null.
            scope.CommitTransaction();

            foreach (int id in createdObjectIds)
            {
                // Each created id gets its own WhenObjectCreated call, made outside the
                // transaction.
                ActionInvoker<IWebhookService>.InvokeAction(service => service.WhenObjectCreated(id));
            }
        }

        // Any path that ends with no computer throws here, but a folder or set created earlier has
        // already been committed.
        if (objectId < 1)
        {
            throw new AgentScanException(AgentScanException.Type.ComputerNotCreated, $"Computer with the hostname {compName} was not created.", nameof(CreateAsync));
        }

        return objectId;
    }

}
