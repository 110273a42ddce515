/*
 * Reads ticket states in the current person's language. Each localized lookup asks the current
 * person service for a locale id and passes it to the state repository. Lookups by id, by
 * behaviour and section, by the ticket's current state and by name work this way, and the name
 * lookup first requires that the ticket exists. The ad hoc approval flag and the process state
 * list go to the repository without a locale.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.TicketStateBehavior;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using System;
using System.Collections.Generic;

namespace Mimerex.API.SD.Service
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    public class TicketStateService(
            ITicketStateRepository ticketStateRepository,
            ITicketRepository ticketRepository,
            ICurrentPersonService currentPersonService) : ServiceBase,
            ITicketStateService
    {
        public TicketState GetById(int stateId)
        {
            // The locale is read on every call rather than stored, so each lookup uses whatever
            // the current person service reports at that moment.
            int languageId = currentPersonService.GetLocaleId();
            return ticketStateRepository.GetById(stateId, languageId);
        }

        public TicketState GetByBehaviorId(BehaviorId behaviorId, int sectionId)
        {
            return ticketStateRepository.GetByStateId(behaviorId, sectionId, currentPersonService.GetLocaleId());
        }

        public TicketState GetCurrentByTicketId(int ticketId)
        {
            return ticketStateRepository.GetCurrentByTicketId(ticketId, currentPersonService.GetLocaleId());
        }

        public TicketState GetByName(string stateName, int ticketId)
        {
            // An unknown ticket id throws ArgumentException before any state is searched by name.
            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            }
            return ticketStateRepository.GetByName(ticketId, stateName, currentPersonService.GetLocaleId());
        }

        public IEnumerable<StateRequiredColumnModel> GetEmptyRequiredFieldsForState(int ticketId, int stateId)
        {
            Log.Trace("{TicketId} {StateId}", ticketId, stateId);

            // The current locale and true are passed along with the ticket and state ids; the
            // repository decides which required fields come back.
            return ticketStateRepository.GetRequiredFields(ticketId, stateId, currentPersonService.GetLocaleId(), true);
        }

        public bool IsAdHocApprovalEnabled(int ticketStateId)
        {
            Log.Trace("{TicketStateId}", ticketStateId);
            // Passes the state id straight to the repository, with no existence check and no
            // locale.
            return ticketStateRepository.IsAdHocApprovalEnabled(ticketStateId);
        }

        public IEnumerable<TicketState> GetFromProcess(int processId)
        {
            Log.Trace("{ProcessId}", processId);

            // Process states are fetched without a locale, unlike the lookups above.
            return ticketStateRepository.GetFromProcess(processId);
        }
    }
}
