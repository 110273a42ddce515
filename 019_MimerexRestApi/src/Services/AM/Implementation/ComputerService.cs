/*
 * Resolves the asset-management computer object id for an agent report, and creates the computer
 * when needed. Find first asks the agent API for a matching id. A zero result falls back to a
 * hostname lookup, which rejects hidden, discarded or ambiguous matches through
 * AgentScanException. When nothing matches and the AssetManagement_Agent_CreateNewComputers
 * setting is on, Create builds the folder, optional set and computer objects inside one
 * transaction, fills properties from the agent data and plans scans. Webhooks for the new objects
 * are raised only after the commit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository;
using Mimerex.Context;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Mappers.AM;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common.Implementation;
using Mimerex.API.Common;
using ApiAgentData = Mimerex.API.AM.Model.Detection.AgentData;
using RestApiAgentData = Mimerex.RestApi.Models.AM.AgentData;

namespace Mimerex.RestApi.Services.AM.Implementation
{
    public class ComputerService : BaseService, IComputerService
    {
        private readonly IComputerRepository computerRepository;
        private readonly IObjectRepository objectRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IDetectionRepository detectionRepository;
        public ComputerService(IComputerRepository computerRepository, IObjectRepository objectRepository, IPropertyRepository propertyRepository, IDetectionRepository detectionRepository)
        {
            this.computerRepository = computerRepository;
            this.objectRepository = objectRepository;
            this.propertyRepository = propertyRepository;
            this.detectionRepository = detectionRepository;
        }
        /// <summary>
        /// Returns the id of the computer matching the agent data. A 0 from the agent API means no
        /// match, so the hostname path runs. The result can still be 0 when the hostname is empty,
        /// or when the computer is absent and creation is disabled.
        /// </summary>
        public async Task<int> Find(RestApiAgentData agentData, CancellationToken cancellationToken)
        {
            ApiAgentData agentDataApimodel = AgentDataMapper.ToApiAgentData(agentData);

            int computerId = await API.Internal.Agent.GetComputerIdAsync(agentDataApimodel, cancellationToken);
            if (computerId == 0)
            {
                computerId = await FindOrCreateByNameAsync(agentDataApimodel, cancellationToken);
            }

            return computerId;
        }

        /// <summary>
        /// Only a ComputerNotFound failure leads to creation; hidden, discarded and multiple-match
        /// failures propagate to the caller. An empty hostname skips the lookup entirely and yields
        /// 0.
        /// </summary>
        private async Task<int> FindOrCreateByNameAsync(ApiAgentData data, CancellationToken cancellationToken)
        {
            int computerId = 0;
            if (!string.IsNullOrEmpty(data.Hostname))
            {
                try
                {
                    computerId = await FindByNameAsync(data, cancellationToken);
                }
                catch (AgentScanException ex)
                {
                    if (ex.ExceptionType == AgentScanException.Type.ComputerNotFound)
                    {
                        // With creation disabled, computerId stays 0 and Find returns 0 rather
                        // than throwing.
                        if (DbProperty.AssetManagement_Agent_CreateNewComputers)
                        {
                            computerId = await Create(data, cancellationToken);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return computerId;
        }
        /// <summary>
        /// The checks run in the order not found, hidden, discarded, so a computer that is both
        /// hidden and discarded is reported as hidden. The name shown in messages is the FQDN when
        /// AM_ShowDomainInComputerName is set, and the short hostname otherwise.
        /// </summary>
        private async Task<int> FindByNameAsync(ApiAgentData data, CancellationToken cancellationToken)
        {
            var computer = await GetByNameAsync(data.FqdnHostname, data.Hostname, cancellationToken);
            string compName = data.Hostname;
            if (DbProperty.AM_ShowDomainInComputerName)
            {
                compName = data.FqdnHostname;
            }

            if (computer == null)
            {
                throw new AgentScanException(AgentScanException.Type.ComputerNotFound, $"Computer with the hostname {compName} not found.", nameof(FindByNameAsync));
            }
            if (computer.Hidden)
            {
                throw new AgentScanException(AgentScanException.Type.ComputerHidden, $"Computer with the hostname {compName} is hidden.", nameof(FindByNameAsync));
            }
            if (computer.Discarded)
            {
                throw new AgentScanException(AgentScanException.Type.ComputerDiscarded, $"Computer with the hostname {compName} is in the discarded assets.", nameof(FindByNameAsync));
            }

            return computer.ObjectId;
        }
        /// <summary>
        /// A single repository match is returned as is, even if hidden or discarded, leaving
        /// FindByNameAsync to reject it. With several matches, only visible, non-discarded ones
        /// count. For three matches with two discarded, the remaining one is returned. With none
        /// left, null makes the caller report ComputerNotFound. With two or more left,
        /// MoreComputersFound is thrown.
        /// </summary>
        private async Task<Computer> GetByNameAsync(string fqdnHostname, string hostname, CancellationToken cancellationToken)
        {
            var computers = await computerRepository.GetByNameAsync(fqdnHostname, hostname, cancellationToken);
            if (computers == null || !computers.Any())
            {
                return null;
            }
            if (computers.Count() == 1)
            {
                return computers.First();
            }

            computers = computers.Where(s => s != null && !s.Hidden && !s.Discarded);
            if (!computers.Any())
            {
                return null;
            }

            if (computers.Count() > 1)
            {
                string compName = hostname;
                if (DbProperty.AM_ShowDomainInComputerName)
                {
                    compName = fqdnHostname;
                }

                throw new AgentScanException(AgentScanException.Type.MoreComputersFound, $"More than one computer with the hostname {compName} was found in the database.", nameof(GetByNameAsync));
            }
            return computers.First();
        }

        /// <summary>
        /// Creates the computer under the folder for new computers and returns its object id,
        /// throwing ComputerNotCreated when no id above 0 results.
        /// </summary>
        private async Task<int> Create(ApiAgentData data, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(data.Hostname))
            {
                throw new AgentScanException(AgentScanException.Type.ComputerNotCreated, $"Computer was not created, missing hostname.", nameof(Create));
            }

            int objectId = 0;
            string compName = data.Hostname;
            if (DbProperty.AM_ShowDomainInComputerName)
            {
                compName = data.FqdnHostname;
            }
            // All inserts share one transaction, and the ids of new objects are gathered in
            // createdObjectIds so webhooks fire only after the commit.
            using (var scope = MimerexContext.GetConnectionScope())
            {
                scope.BeginTransaction();
                var createdObjectIds = new List<int>();
                var folder = await computerRepository.FindOrCreateFolderForNewComputersAsync(cancellationToken);
                if (folder != null)
                {
                    // An existing folder is not reported as created, so it gets no webhook.
                    if (folder.NewlyCreated)
                    {
                        createdObjectIds.Add(folder.Id);
                    }
                    if (folder.Id > 0)
                    {
                        int computerClassId = Mimerex.API.AM.ObjectType.GetDeviceTypeId(data.Hostname, data.Model, data.ChassisTypeId);
                        // A class id of 0 means no device type was derived from hostname, model
                        // and chassis type, so the configured default computer class is used.
                        if (computerClassId == 0)
                        {
                            computerClassId = DbProperty.AMDefaultComputerClass;
                        }

                        int setTemplateId = await computerRepository.GetComputerSetTemplateIdAsync(computerClassId, cancellationToken);
                        // When the class has a set template, a set object is created in the folder
                        // and folder.Id is replaced with its id, so the computer below is created
                        // inside the set rather than directly in the folder.
                        if (setTemplateId > 0)
                        {
                            folder.Id = await objectRepository.CreateByTemplateAsync(folder.Id, compName, 6, cancellationToken, setTemplateId);
                            createdObjectIds.Add(folder.Id);
                        }
                        objectId = await objectRepository.CreateByTemplateAsync(folder.Id, compName, computerClassId, cancellationToken);
                        Mimerex.API.AM.ObjectProperty.Update(objectId, Mimerex.API.Common.Model.Database.tblKind.KindCode.cHostname, compName, false, true);

                        if (objectId > 0)
                        {
                            // The template property kinds of the new object decide which agent
                            // values are written; serial number, MAC addresses and model are
                            // skipped when their kind is absent.
                            var objectProperties = await propertyRepository.GetTemplatePropertiesKindsFromObject(objectId, cancellationToken);
                            if (!string.IsNullOrEmpty(data.MimerexAgentDeviceId))
                            {
                                // The agent device id is written whenever it is present; if the
                                // template lacks its kind, the missing agent properties are added
                                // to the template first.
                                if (!objectProperties.Any(s => s.intKindCode == (int)Mimerex.API.Common.Model.Database.tblKind.KindCode.cMimerexAgentDeviceId))
                                {
                                    await API.Internal.Agent.AddMissingPropsToAmTemplateAndUnifyAsync(cancellationToken);
                                }
                                Mimerex.API.AM.ObjectProperty.Update(objectId, Mimerex.API.Common.Model.Database.tblKind.KindCode.cMimerexAgentDeviceId, data.MimerexAgentDeviceId, false, true);
                            }
                            if (!string.IsNullOrEmpty(data.BiosSerialNumber))
                            {
                                if (objectProperties.Any(s => s.intKindCode == (int)Mimerex.API.Common.Model.Database.tblKind.KindCode.SerialNumber))
                                {
                                    Mimerex.API.AM.ObjectProperty.Update(objectId, Mimerex.API.Common.Model.Database.tblKind.KindCode.SerialNumber, data.BiosSerialNumber, false, true);
                                }
                            }
                            if (data.MacAddresses != null && data.MacAddresses.Length > 0)
                            {
                                if (objectProperties.Any(s => s.intKindCode == (int)Mimerex.API.Common.Model.Database.tblKind.KindCode.cMacAddress))
                                {
                                    // MAC addresses are stored as one string, e.g. ["A", "B"]
                                    // becomes "A;B".
                                    var macAddrListstring = string.Join(";", data.MacAddresses);
                                    Mimerex.API.AM.ObjectProperty.Update(objectId, Mimerex.API.Common.Model.Database.tblKind.KindCode.cMacAddress, macAddrListstring, false, true);
                                }
                            }
                            if (!string.IsNullOrEmpty(data.Model))
                            {
                                if (objectProperties.Any(s => s.intKindCode == (int)Mimerex.API.Common.Model.Database.tblKind.KindCode.ModelName))
                                {
                                    Mimerex.API.AM.ObjectProperty.Update(objectId, Mimerex.API.Common.Model.Database.tblKind.KindCode.ModelName, data.Model, false, true);
                                }
                            }
                            // Once the properties are set, required-property alerts are
                            // recalculated and scans are planned for the new computer.
                            await propertyRepository.CalculateRequiredPropertyAlertAsync(objectId.ToString(), cancellationToken, false);
                            await detectionRepository.PlanScansForComputer(objectId, cancellationToken);
                            createdObjectIds.Add(objectId);
                        }
                    }
                }

                // The commit runs even when the folder was missing or had no positive id; objectId
                // then stays 0 and the check below throws.
                scope.CommitTransaction();
                foreach(int id in createdObjectIds)
                {
                    // Webhooks run in creation order: folder, then set, then computer.
                    Webhook.WhenObjectCreated(id);
                }
            }

            if (objectId < 1)
            {
                throw new AgentScanException(AgentScanException.Type.ComputerNotCreated, $"Computer with the hostname {compName} was not created.", nameof(Create));
            }

            return objectId;
        }
    }
}
