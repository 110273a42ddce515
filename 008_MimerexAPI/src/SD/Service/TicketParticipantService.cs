/*
 * Reads and changes the list of people taking part in a ticket through the participant repository.
 * Get can leave out the ticket's requester. Add and Remove are allowed only for the system person
 * or a person who passes CheckForRights. Add also drops ids that are already participants, as well
 * as the guest and system persons, before inserting.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.SD.Service
{
    internal class TicketParticipantService : ServiceBase, ITicketParticipantService
    {
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketParticipantRepository ticketParticipantRepository;
        private readonly IPersonRepository personRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPersonRightsService personRightsService;

        public TicketParticipantService(
            ITicketRepository ticketRepository,
            ITicketParticipantRepository ticketParticipantRepository,
            IPersonRepository personRepository,
            ICurrentPersonService currentPersonService,
            IPersonRightsService personRightsService)
        {
            this.ticketRepository = ticketRepository;
            this.ticketParticipantRepository = ticketParticipantRepository;
            this.personRepository = personRepository;
            this.currentPersonService = currentPersonService;
            this.personRightsService = personRightsService;
        }

        /// <summary>
        /// Throws ArgumentException when the ticket does not exist. With ignoreRequester, the
        /// ticket is loaded a second time to learn the requester's person id.
        /// </summary>
        public IEnumerable<tPerson> Get(int ticketId, bool ignoreRequester = false)
        {
            Log.Trace("{TicketId} {IgnoreRequester}", ticketId, ignoreRequester);

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException(nameof(ticketId));
            }

            var participants = ticketParticipantRepository.Get(ticketId);

            if (ignoreRequester)
            {
                var ticketDetails = ticketRepository.GetById(ticketId);
                // Where builds a lazy filter, so the requester id is compared when the caller
                // enumerates the result.
                return participants.Where(p => p.iPersonId != ticketDetails.liHdTicketUserPersonId);
            }

            return participants;
        }

        public void Add(int ticketId, IEnumerable<int> idsToAdd)
        {
            Log.Trace("{TicketId}", ticketId);

            // A null list is a no-op that returns before the ticket, rights or persons are
            // checked. Remove behaves the same way.
            if (idsToAdd == null)
            {
                return;
            }

            var ticketDetails = ticketRepository.GetById(ticketId);
            if (ticketDetails == null)
            {
                throw new ArgumentException(nameof(ticketId));
            }

            var guestPersonDetails = personRepository.GetGuest();
            var systemPersonDetails = personRepository.GetSystem();

            var currentPersonDetails = currentPersonService.Get();
            // The system person skips the rights check. Any other current person needs
            // CheckForRights to pass, or the call throws UnauthorizedAccessException.
            if (currentPersonDetails.iPersonId != systemPersonDetails.iPersonId
                && !CheckForRights(currentPersonDetails.iPersonId, ticketId))
            {
                throw new UnauthorizedAccessException(Localization.AddTicketParticipantUnauthorizedAccessException);
            }

            var currentIds = ticketParticipantRepository.Get(ticketId).Select(p => p.iPersonId);

            var idsForCheck = new List<int> { guestPersonDetails.iPersonId, systemPersonDetails.iPersonId };
            // Except is set-based, so duplicates in idsToAdd collapse too. With idsToAdd [5, 5,
            // 7], current participants [7], guest 1 and system 2, only person 5 is added.
            var participants = idsToAdd
                .Except(currentIds)
                .Except(idsForCheck)
                .Select(personId => new TicketRequestParticipant { TicketId = ticketId, PersonId = personId });

            // The repository is called only when at least one new id remains.
            if (participants.Any())
            {
                ticketParticipantRepository.Add(participants);
            }
        }

        public void Remove(int ticketId, IEnumerable<int> idsToRemove)
        {
            Log.Trace("{TicketId}", ticketId);

            if (idsToRemove == null)
            {
                return;
            }

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException(nameof(ticketId));
            }

            var systemPersonDetails = personRepository.GetSystem();

            var currentPersonDetails = currentPersonService.Get();
            if (currentPersonDetails.iPersonId != systemPersonDetails.iPersonId
                && !CheckForRights(currentPersonDetails.iPersonId, ticketId))
            {
                throw new UnauthorizedAccessException(Localization.RemoveTicketParticipantUnauthorizedAccessException);
            }

            // Unlike Add, the ids are passed to the repository unfiltered, including ids that are
            // not participants.
            if (idsToRemove.Any())
            {
                ticketParticipantRepository.Remove(ticketId, idsToRemove);
            }
        }

        /// <summary>
        /// Grants rights to the ticket's requester, to an existing participant, or to a member of
        /// any section role among Manager, Operator and Solver. The role check is given only the
        /// person id and the combined role flags.
        /// </summary>
        private bool CheckForRights(int currentPersonId, int ticketId)
        {
            if (personRightsService.IsTicketRequester(currentPersonId, ticketId)
                || personRightsService.IsTicketParticipant(currentPersonId, ticketId)
                || personRightsService.IsAnySectionRoleMember(
                    currentPersonId,
                    SectionRoles.Manager | SectionRoles.Operator | SectionRoles.Solver))
            {
                return true;
            }
            return false;
        }
    }
}
