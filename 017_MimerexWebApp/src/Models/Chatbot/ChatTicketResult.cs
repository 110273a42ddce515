/*
 * Extends a chatbot result with a ticket's tag, requester, service and state.
 */
namespace Mimerex.WebApp.Models.Chatbot
{
    public class ChatTicketResult : ChatResult
    {
        public string Tag { get; set; }
        public string Requester { get; set; }
        public string Service { get; set; }
        public string State { get; set; }
    }
}
