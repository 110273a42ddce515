/*
 * Carries a chatbot query with its HTML and plain-text response for storing in history.
 */
namespace Mimerex.WebApp.Models.Chatbot
{
    public class StoreChatbotHistoryRequest
    {
        public string Query { get; set; }
        public string ResponseHtml { get; set; }
        public string ResponseText { get; set; }
        
    }
}
