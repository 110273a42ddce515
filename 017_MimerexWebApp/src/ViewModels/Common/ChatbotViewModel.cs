/*
 * Holds a pending chatbot query along with its response as HTML and as plain text; the
 * parameterless constructor leaves all three null.
 */
namespace Mimerex.WebApp.ViewModels.Common
{
    public class ChatbotViewModel
    {
        public string PendingQuery { get; set; }
        public string PendingResponseHtml { get; set; }
        public string PendingResponseText { get; set; }

        public ChatbotViewModel() { }

        public ChatbotViewModel(string pendingQuery, string pendingResponseHtml, string pendingResponseText)
        {
            PendingQuery = pendingQuery;
            PendingResponseHtml = pendingResponseHtml;
            PendingResponseText = pendingResponseText;
        }
    }
}
