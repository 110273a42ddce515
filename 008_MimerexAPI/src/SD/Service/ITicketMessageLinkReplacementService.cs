/*
 * Declares one step that takes a ticket message and its To and Cc recipient strings and returns an
 * HtmlTextModel.
 */
using Mimerex.API.Common.Model;

namespace Mimerex.API.SD.Service
{
    public interface ITicketMessageLinkReplacementService
    {
        HtmlTextModel ReplaceTicketLinkForGuestRequesterIfNeeded(int ticketId, HtmlTextModel message, string recipientsTo, string recipientsCc);
    }
}
