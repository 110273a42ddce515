/*
 * Carries a chatbot reply as text and HTML, plus article, asset, ticket, service and news fields
 * that start as empty strings instead of null.
 */
using Mimerex.API.SD.Model;

namespace Mimerex.WebApp.Models.Chatbot
{
    public class ChatResponse
    {
        public ChatResponse()
        {
        }

        public string Text { get; set; }

        public string Html { get; set; }

        public string Articles { get; set; } = string.Empty;

        public string Assets { get; set; } = string.Empty;

        public string Tickets { get; set; } = string.Empty;

        public string Services { get; set; } = string.Empty;

        public string News { get; set; } = string.Empty;
    }
}
