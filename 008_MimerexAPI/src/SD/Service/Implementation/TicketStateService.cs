/*
 * Looks up ticket states and state metadata by delegating to the ticket state repository. Most
 * lookups add the current person's locale ID, read again on every call, and pass it to the
 * repository with their keys. The ad hoc approval check and the process listing pass no locale.
 * The name lookup first checks through the ticket repository that the ticket exists.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository;
using System;
using System.Collections.Generic;

namespace Mimerex.API.SD.Service.Implementation
{
    public class TicketStateService : ServiceBase, ITicketStateService
    {
        private readonly ITicketStateRepository ticketStateRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly ICurrentPersonService currentPersonService;

        public TicketStateService(ITicketStateRepository ticketStateRepository, ITicketRepository ticketRepository, ICurrentPersonService currentPersonService)
        {
            this.ticketStateRepository = ticketStateRepository;
            this.ticketRepository = ticketRepository;
            this.currentPersonService = currentPersonService;
        }

        public TicketState GetById(int stateId)
        {
            int localeId = currentPersonService.GetLocaleId();

            return ticketStateRepository.GetById(stateId, localeId);
        }

        /// <summary>
        /// The state is found from a behavior within a section rather than by its own ID; both keys
        /// and the locale go to GetByStateId.
        /// </summary>
        public TicketState GetByBehaviorId(TicketStateBehavior.BehaviorId behaviorId, int sectionId)
        {
            return ticketStateRepository.GetByStateId(behaviorId, sectionId, currentPersonService.GetLocaleId());
        }

        public TicketState GetCurrentByTicketId(int ticketId)
        {
            return ticketStateRepository.GetCurrentByTicketId(ticketId, currentPersonService.GetLocaleId());
        }

        public TicketState GetByName(string stateName, int ticketId)
        {
            // An unknown ticket ID raises ArgumentException with the ID in the message, so the
            // name lookup only runs for tickets the repository reports as existing.
            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            }

            return ticketStateRepository.GetByName(ticketId, stateName, currentPersonService.GetLocaleId());
        }

        public IEnumerable<StateRequiredColumnModel> GetEmptyRequiredFieldsForState(int ticketId, int stateId)
        {
            Log.Trace("{TicketId} {StateId}", ticketId, stateId);

            // The ticket, state and locale are forwarded with a fixed true flag, and the result is
            // returned without further filtering.
            return ticketStateRepository.GetRequiredFields(ticketId, stateId, currentPersonService.GetLocaleId(), true);
        }

        public bool IsAdHocApprovalEnabled(int ticketStateId)
        {
            Log.Trace("{TicketStateId}", ticketStateId);

            // Unlike the lookups above, no locale is passed, so the answer depends only on the
            // state ID.
            return ticketStateRepository.IsAdHocApprovalEnabled(ticketStateId);
        }

        public IEnumerable<TicketState> GetFromProcess(int processId)
        {
            Log.Trace("{ProcessId}", processId);

            return ticketStateRepository.GetFromProcess(processId);
        }
    }
}
