/*
 * Rewrites links to the current ticket in an outgoing notification's HTML so they point to a
 * guest-facing URL. This happens only when the ticket requester is among the recipients. The
 * public method checks, in order: a non-empty message, the requester-URL service allowing the
 * guest URL, the ticket existing, the requester email appearing in To or Cc, and a non-empty guest
 * URL. Any failed check returns the original message object unchanged. Otherwise three regex
 * passes replace the matching href attributes, and a new HtmlTextModel keeps the original
 * attachments.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using System;
using System.Net;
using System.Text.RegularExpressions;
using Database = Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service
{
    internal class TicketMessageLinkReplacementService : ServiceBase, ITicketMessageLinkReplacementService
    {
        private readonly ITicketRequesterUrlService ticketRequesterUrlService;
        private readonly ITicketRepository ticketRepository;

        public TicketMessageLinkReplacementService(
            ITicketRequesterUrlService ticketRequesterUrlService,
            ITicketRepository ticketRepository)
        {
            this.ticketRequesterUrlService = ticketRequesterUrlService;
            this.ticketRepository = ticketRepository;
        }

        public HtmlTextModel ReplaceTicketLinkForGuestRequesterIfNeeded(
            int ticketId,
            HtmlTextModel message,
            string recipientsTo,
            string recipientsCc)
        {
            if (message == null || string.IsNullOrEmpty(message.HtmlText))
            {
                return message;
            }

            if (!ticketRequesterUrlService.ShouldUseGuestTicketUrlForRequesterNotification(ticketId))
            {
                return message;
            }

            var ticket = ticketRepository.GetById(ticketId);
            if (ticket == null)
            {
                return message;
            }

            if (!IsRequesterInRecipients(ticket, recipientsTo, recipientsCc))
            {
                return message;
            }

            var guestUrl = ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(ticketId);
            if (string.IsNullOrEmpty(guestUrl))
            {
                return message;
            }

            var replacedHtml = ReplaceCurrentTicketLinks(message.HtmlText, ticketId, guestUrl);

            // A new model is returned rather than the input being modified, so the caller's
            // original message is left as it was.
            return new HtmlTextModel(replacedHtml, message.Attachments);
        }

        /// <summary>
        /// Joins To and Cc with a semicolon and tests each non-blank requester email (primary, then
        /// second) as a case-insensitive substring of that text.
        /// </summary>
        private static bool IsRequesterInRecipients(Database.tHdTicket ticket, string recipientsTo, string recipientsCc)
        {
            var combined = recipientsTo + ";" + recipientsCc;
            if (!string.IsNullOrWhiteSpace(ticket.sHdTicketUserEmail)
                && combined.Contains(ticket.sHdTicketUserEmail, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(ticket.UserEmail2)
                && combined.Contains(ticket.UserEmail2, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Three URL shapes are handled: a path form and two query-string forms of Ticket/Index.
        /// Each pass works on the previous pass's output.
        /// </summary>
        private static string ReplaceCurrentTicketLinks(string html, int ticketId, string newTicketUrl)
        {
            // The lookahead stops a prefix match on the id: for ticket 12, "/Ticket/12?x" matches
            // but "/Ticket/123" does not, because "3" is not among end, /, ?, #, & or a quote.
            html = ReplaceHrefContaining(html, $"/Ticket/{ticketId}", @"(?=$|[/?#&""'])", newTicketUrl);
            // In the query forms the id is a parameter value, so only end, &, # or a quote may
            // follow it. "/" and "?" are not allowed here.
            html = ReplaceHrefContaining(html, $"/Ticket/Index?Id={ticketId}", @"(?=$|[&#""'])", newTicketUrl);
            html = ReplaceHrefContaining(html, $"/Ticket/Index/?Id={ticketId}", @"(?=$|[&#""'])", newTicketUrl);

            return html;
        }

        private static string ReplaceHrefContaining(string html, string literalUrlPart, string lookaheadPattern, string newUrl)
        {
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(literalUrlPart) || string.IsNullOrEmpty(newUrl))
            {
                return html;
            }

            // Group 1 captures the opening quote and \1 requires the same closing quote. The url
            // group excludes quotes on both sides of the escaped literal, so a match stays inside
            // one attribute value.
            var pattern =
                @"href\s*=\s*([""'])(?<url>[^""']*"
                + Regex.Escape(literalUrlPart)
                + lookaheadPattern
                + @"[^""']*)\1";

            // The whole href attribute is rebuilt with the original quote and the HTML-encoded new
            // URL. Because of IgnoreCase, "HREF" and "/ticket/" also match.
            return Regex.Replace(html, pattern, match =>
            {
                var quote = match.Groups[1].Value;
                return "href=" + quote + WebUtility.HtmlEncode(newUrl) + quote;
            }, RegexOptions.IgnoreCase);
        }
    }
}
