/*
 * Holds one chat message's role and content, stamped with the UTC time at creation.
 */
namespace Mimerex.WebApp.Models.Chatbot
{
    using System;

    public class ChatMessageModel
    {
        public ChatMessageModel()
        {
        }

        public string Role { get; set; }

        public string Content { get; set; }

        public DateTime Time { get; set; } = DateTime.UtcNow;
    }
}
