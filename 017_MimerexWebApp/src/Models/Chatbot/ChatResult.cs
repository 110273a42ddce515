/*
 * Holds one chatbot result: a name, its text and a URL.
 */
namespace Mimerex.WebApp.Models.Chatbot
{
    public class ChatResult
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }
}
