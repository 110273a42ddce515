/*
 * Wraps the process repository with argument checks and runs multi-step writes inside one
 * connection-scope transaction. Create inserts the process and then its default states; Edit
 * updates the localized name before the process row. Each runs between BeginTransaction and
 * CommitTransaction. CheckRecursiveRuleRiskAsync uses the ticket state repository, the current
 * person's locale and a process lookup by template to decide whether an automatically created
 * ticket could lead back into its own process.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.Repository.SD;
using System;
using Mimerex.API.Common.Model.Database;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    public class ProcessService : IProcessService
    {
        private readonly IProcessRepository processRepository;
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ICurrentPersonService currentPersonService;

        /// <summary>
        /// Resolves all three dependencies from DIContainerAccessor for callers that construct the
        /// service without injection.
        /// </summary>
        public ProcessService()
            : this(DIContainerAccessor.Get<IProcessRepository>(), DIContainerAccessor.Get<ITicketStateRepository>(), DIContainerAccessor.Get<ICurrentPersonService>())
        {
        }

        public ProcessService(IProcessRepository processRepository, ITicketStateRepository ticketStateRepository, ICurrentPersonService currentPersonService)
        {
            this.processRepository = processRepository;
            this.ticketStateRepository = ticketStateRepository;
            this.currentPersonService = currentPersonService;
        }

        public EditProcessModel Get(int processId)
        {
            // Ids below 1, including 0, are rejected with ArgumentNullException before reaching
            // the repository.
            if (processId < 1)
            {
                throw new ArgumentNullException(nameof(processId));
            }

            return processRepository.Get(processId);
        }

        public Mimerex.API.Common.Model.Database.TicketType GetById(int processId)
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

            // If either repository call throws, CommitTransaction is never reached and the using
            // declaration disposes the scope without a commit.
            using var scopeInfo = ConnectionScope.Get();

            scopeInfo.BeginTransaction();

            var processId = processRepository.Create(process);
            // Default states need the new process id, so they can only be created after the
            // process row exists.
            processRepository.CreateDefaultStates(processId);

            scopeInfo.CommitTransaction();

            return processId;
        }

        public void Edit(Models.Database.TicketType process)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            using var scopeInfo = ConnectionScope.Get();
            scopeInfo.BeginTransaction();

            // The localized name is updated from process._TicketType before the main row, inside
            // the same transaction.
            processRepository.UpdateLocalizedProcessName(process.id, process._TicketType);
            processRepository.Edit(process);
            scopeInfo.CommitTransaction();
        }

        public IEnumerable<Mimerex.API.Common.Model.Database.TicketState> FindStates(string searchQuery, int processId)
        {
            if (processId < 1)
            {
                throw new ArgumentNullException(nameof(processId));
            }

            return processRepository.FindStates(searchQuery, processId);
        }

        public IEnumerable<Mimerex.API.Common.Model.Database.TicketState> FindExpiredState()
        {
            return processRepository.FindExpiredState();
        }

        public IEnumerable<Mimerex.API.Common.Model.Database.TicketType> FindProcesses(string searchQuery)
        {
            return processRepository.FindProcesses(searchQuery);
        }

        public async Task<bool> HasTicketsInApprovalStateAsync(int stateId)
        {
            // ThrowIfNegative lets 0 through, unlike Get and FindStates, which reject any id below
            // 1.
            ArgumentOutOfRangeException.ThrowIfNegative(stateId);
            return await processRepository.HasTicketsInApprovalStateAsync(stateId);
        }

        public async Task<bool> HasOngoingApprovalAsync(int stateId)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(stateId);
            return await processRepository.HasOngoingApprovalAsync(stateId);
        }

        public async Task<string> GetProcessTypeAsync(int processId)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(processId);
            return await processRepository.GetProcessTypeAsync(processId);
        }

        public async Task<bool> CheckRecursiveRuleRiskAsync(int ticketStateId, int ticketTemplateId)
        {
            var ticketState = ticketStateRepository.GetById(ticketStateId, currentPersonService.GetLocaleId());
            // Only states whose TicketStateBehaviorId is 1 are checked; any other behavior returns
            // false at once.
            if (ticketState.TicketStateBehaviorId != 1)
            {
                return false;
            }

            var sourceProcessId = ticketState.TicketTypeId;
            var createdTicketType = await processRepository.GetByTemplateIdAsync(ticketTemplateId);
            // A template without a process yields null here, which leads to false below.
            var createdProcessId = createdTicketType?.id;

            if (!sourceProcessId.HasValue || !createdProcessId.HasValue)
            {
                return false;
            }

            // Example: the state belongs to process 7 and the template also creates a ticket in
            // process 7, so the new ticket lands in its own source process and true is returned
            // directly.
            if (sourceProcessId.Value == createdProcessId.Value)
            {
                return true;
            }

            // When the two processes differ, the repository looks for a chain of auto-creation
            // rules linking the source to the created process.
            return await processRepository.HasAutoCreationRuleChainRiskAsync(sourceProcessId.Value, createdProcessId.Value);
        }
    }
}
