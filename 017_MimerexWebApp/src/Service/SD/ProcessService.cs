/*
 * Manages ticket processes (TicketType records) and their states by checking arguments and
 * delegating to the process and ticket state repositories. The parameterless constructor resolves
 * the same three dependencies from DIContainerAccessor and chains to the explicit constructor.
 * Create and Edit each run two repository writes inside one transaction from ConnectionScope and
 * commit only after both succeed. CheckRecursiveRuleRiskAsync combines a state lookup in the
 * current person's locale with process lookups to flag auto-creation rules that could loop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.WebApp.Service.SD
{
    public class ProcessService : IProcessService
    {
        private readonly IProcessRepository processRepository;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ICurrentPersonService currentPersonService;

        public ProcessService()
            : this(
                  DIContainerAccessor.Get<IProcessRepository>(),
                  DIContainerAccessor.Get<ITicketStateRepository>(),
                  DIContainerAccessor.Get<ICurrentPersonService>()
                  )
        {
        }

        public ProcessService(IProcessRepository processRepository, ITicketStateRepository ticketStateRepository, ICurrentPersonService currentPersonService)
        {
            this.processRepository = processRepository;
            this.ticketStateRepository = ticketStateRepository;
            this.currentPersonService = currentPersonService;
        }

        public async Task<Models.Processes.EditProcessModel> GetAsync(int processId, CancellationToken cancellationToken)
        {
            // Ids below 1, including 0, are rejected with ArgumentNullException before the
            // repository is queried.
            if (processId < 1)
            {
                throw new ArgumentNullException(nameof(processId));
            }

            var process = await processRepository.GetAsync(processId, cancellationToken);

            return process;
        }

        public API.Common.Model.Database.TicketType GetById(int processId)
        {
            return processRepository.GetById(processId);
        }

        public Models.Database.TicketType GetBySectionId(int sectionId)
        {
            return processRepository.GetBySectionId(sectionId);
        }

        public int Create(Models.Database.TicketType process)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            // CreateDefaultStates needs the new id from Create, so both run in one transaction. An
            // exception in either step skips CommitTransaction.
            using (ScopeInfo connectionScopeInfo = ConnectionScope.Get())
            {
                connectionScopeInfo.BeginTransaction();

                var processId = processRepository.Create(process);
                processRepository.CreateDefaultStates(processId);

                connectionScopeInfo.CommitTransaction();

                return processId;
            }
        }

        public void Edit(Models.Database.TicketType process)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            using (ScopeInfo connectionScopeInfo = ConnectionScope.Get())
            {
                connectionScopeInfo.BeginTransaction();
                
                // The localized name is written before the process row itself, and both writes
                // share one transaction, so neither is committed alone.
                processRepository.UpdateLocalizedProcessName(process.id, process._TicketType);
                processRepository.Edit(process);

                connectionScopeInfo.CommitTransaction();
            }
        }

        public IEnumerable<API.Common.Model.Database.TicketState> FindStates(string searchQuery, int processId)
        {
            // As in GetAsync, ids below 1 are rejected before states are searched.
            if (processId < 1)
            {
                throw new ArgumentNullException(nameof(processId));
            }

            return processRepository.FindStates(searchQuery, processId);
        }

        public IEnumerable<API.Common.Model.Database.TicketState> FindExpiredState()
        {
            return processRepository.FindExpiredState();
        }

        public IEnumerable<API.Common.Model.Database.TicketType> FindProcesses(string searchQuery)
        {
            return processRepository.FindProcesses(searchQuery);
        }

        public async Task<bool> HasTicketsInApprovalStateAsync(int stateId)
        {
            // ThrowIfNegative rejects only values below zero, so a stateId of 0 is passed through
            // while -1 throws ArgumentOutOfRangeException.
            ArgumentOutOfRangeException.ThrowIfNegative(stateId);

            var result = await processRepository.HasTicketsInApprovalStateAsync(stateId);

            return result;
        }

        public async Task<bool> HasOngoingApprovalAsync(int stateId)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(stateId);

            var result = await processRepository.HasOngoingApprovalAsync(stateId);

            return result;
        }

        public async Task<string> GetProcessTypeAsync(int processId, CancellationToken cancellationToken)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(processId);

            var result = await processRepository.GetProcessTypeAsync(processId, cancellationToken);

            return result;
        }

        /// <summary>
        /// Returns true when a create-behavior state uses a template whose process could lead back
        /// to the state's own process, either directly or through a chain of auto-creation rules.
        /// </summary>
        public async Task<bool> CheckRecursiveRuleRiskAsync(int ticketStateId, int ticketTemplateId)
        {
            var state = ticketStateRepository.GetById(ticketStateId, currentPersonService.GetLocaleId());

            // Only states whose behavior creates tickets can start a chain, so any other behavior
            // is reported as no risk.
            if (state.TicketStateBehaviorId != (int)TicketStateBehaviorIdentifier.Create)
            {
                return false;
            }

            int? sourceProcessId = state.TicketTypeId;
            int? destinationProcessId = (await processRepository.GetByTemplateIdAsync(ticketTemplateId))?.id;

            // If either process is unknown, for example a template with no process, no risk is
            // reported.
            if (!sourceProcessId.HasValue || !destinationProcessId.HasValue)
            {
                return false;
            }

            // The same process on both ends is a direct loop. A state in process 4 with a template
            // of process 4 returns true without asking the repository.
            if (sourceProcessId.Value == destinationProcessId.Value)
            {
                return true;
            }

            var result = await processRepository.HasAutoCreationRuleChainRiskAsync(sourceProcessId.Value, destinationProcessId.Value);

            return result;
        }

        public async Task<int> DuplicateProcessAsync(Models.Processes.EditProcessModel process, CancellationToken cancellationToken)
        {
            // Null input is rejected; otherwise the repository's new process id is returned
            // unchanged.
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            var processId = await processRepository.DuplicateProcessAsync(process, cancellationToken);

            return processId;
        }
    }
}
