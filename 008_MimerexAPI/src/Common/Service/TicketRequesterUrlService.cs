/*
 * Builds the ticket links placed in notifications sent to a ticket's requester. The base address
 * comes from the WebAppUrl property; when it is empty, both link methods return null. The route is
 * either the numeric ticket id or, for a guest requester, an Index route that carries the ticket's
 * feedback link id as a Guid query value. Ticket lookups throw ArgumentException with a localized
 * message when the id is not found.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository.Interfaces;
using System;

namespace Mimerex.API.Common.Service
{
    internal class TicketRequesterUrlService : ServiceBase, ITicketRequesterUrlService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly IPersonRepository personRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly ISectionRepository sectionRepository;

        public TicketRequesterUrlService(
            IPropertyRepository propertyRepository,
            IPersonRepository personRepository,
            ITicketRepository ticketRepository,
            ISectionRepository sectionRepository)
        {
            this.propertyRepository = propertyRepository;
            this.personRepository = personRepository;
            this.ticketRepository = ticketRepository;
            this.sectionRepository = sectionRepository;
        }

        /// <summary>
        /// Example: with WebAppUrl set to "X/" and ticket 42 not using the guest route, the result
        /// is "X/Ticket/42". With the guest route it is "X/Ticket/Index/?Guid=" followed by the
        /// feedback link id.
        /// </summary>
        public string GetTicketDetailUrlForRequesterNotification(int ticketId)
        {
            string webAppUrl = propertyRepository.WebAppUrl.Value;

            if (string.IsNullOrEmpty(webAppUrl))
                return null;

            // TrimEnd removes all trailing slashes, so joining with "/" below gives exactly one
            // separator.
            webAppUrl = webAppUrl.TrimEnd('/');

            // The ticket is looked up only after the URL check. An empty WebAppUrl returns null
            // even for an unknown ticket id; otherwise an unknown id throws.
            string ticketRoute = GetTicketRouteForRequesterNotification(ticketId);

            return $"{webAppUrl}/{"Ticket"}/{ticketRoute}";
        }

        public string GetTicketUrlTextForRequesterNotification(int ticketId)
        {
            string webAppUrl = propertyRepository.WebAppUrl.Value;

            if (string.IsNullOrEmpty(webAppUrl))
                return null;

            webAppUrl = webAppUrl.TrimEnd('/');

            string ticketRoute = GetTicketRouteForRequesterNotification(ticketId);

            // The trimmed base goes in as the first format argument and the route as the second.
            // One space is appended after the localized text.
            return string.Format(Localization.ForMoreDetailsSeeColonBrParamHdTicketAspxParam + " ", webAppUrl, ticketRoute);
        }

        public string GetTicketRouteForRequesterNotification(int ticketId)
        {
            var ticket = GetTicket(ticketId);
            var section = GetSection(ticket);

            if (ShouldUseGuestTicketUrlForRequester(ticket, section))
            {
                string guestLinkId = EnsureFeedbackLinkId(ticket);
                // nameof(Guid) evaluates to the literal "Guid", which becomes the query parameter
                // name.
                return $"Index/?{nameof(Guid)}={guestLinkId}";
            }

            return ticket.iHdTicketId.ToString();
        }

        public bool IsGuestRequester(int ticketId)
        {
            var ticket = GetTicket(ticketId);
            var guestPerson = personRepository.GetGuest();

            // Returns false when no guest person exists. It throws the same ArgumentException as
            // the other methods when the ticket is missing.
            return guestPerson != null && ticket.liHdTicketUserPersonId == guestPerson.iPersonId;
        }

        /// <summary>
        /// The guest route needs all four conditions: the section lets guests see tickets, a guest
        /// person exists, the requester is that guest, and the ticket has a non-blank requester
        /// e-mail. Failing any one gives the numeric-id route.
        /// </summary>
        private bool ShouldUseGuestTicketUrlForRequester(tHdTicket ticket, tHdSection section)
        {
            // GetTicket never returns null, but the section lookup may. A null section falls back
            // to the numeric route instead of throwing.
            if (ticket == null || section == null)
                return false;

            // Only for guest services
            if (!section.GuestCanSeeTickets)
                return false;

            var guestPerson = personRepository.GetGuest();

            // No guest person, cannot build access
            if (guestPerson == null)
                return false;

            // Ticket requester must be guest
            if (ticket.liHdTicketUserPersonId != guestPerson.iPersonId)
                return false;

            // Notification e-mail must exist
            if (string.IsNullOrWhiteSpace(ticket.sHdTicketUserEmail))
                return false;

            return true;
        }

        private string EnsureFeedbackLinkId(tHdTicket ticket)
        {
            return ticketRepository.GetFeedbackLinkId(ticket.iHdTicketId);
        }

        private tHdTicket GetTicket(int ticketId)
        {
            return ticketRepository.GetById(ticketId)
                ?? throw new ArgumentException(Localization.TicketDoesNotExist);
        }

        private tHdSection GetSection(tHdTicket ticket)
        {
            return sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        }

        /// <summary>
        /// Exposes the same decision that GetTicketRouteForRequesterNotification uses, so callers
        /// can tell which kind of link a notification will carry.
        /// </summary>
        public bool ShouldUseGuestTicketUrlForRequesterNotification(int ticketId)
        {
            var ticket = GetTicket(ticketId);
            var section = GetSection(ticket);

            return ShouldUseGuestTicketUrlForRequester(ticket, section);
        }
    }
}
