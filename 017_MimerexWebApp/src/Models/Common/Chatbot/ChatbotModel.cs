/*
 * Plain data shapes for a chat exchange: a request with the message history and a debug switch,
 * and a response with text, HTML and several extra string sections. A third request stores one
 * query with its answer.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Common.Chatbot;

public class ChatMessageModel
{
    public string Role { get; set; }
    public string Content { get; set; }
    public DateTime Time { get; set; } = DateTime.UtcNow;
}

public class ChatRequest
{
    public bool IsDebugOn { get; set; }
    public List<ChatMessageModel> History { get; set; } = new();
}

public class ChatResponse
{
    public string Text { get; set; }
    public string Html { get; set; }
    /// <summary>
    /// These sections default to empty strings, so a response that never sets them has no nulls
    /// there.
    /// </summary>
    public string Articles { get; set; } = string.Empty;
    public string Assets { get; set; } = string.Empty;
    public string CreatedTickets { get; set; } = string.Empty;
    public string Tickets { get; set; } = string.Empty;
    public string Services { get; set; } = string.Empty;
    public string News { get; set; } = string.Empty;
    public string DebugInfo { get; set; } = string.Empty;
}

public class StoreChatbotHistoryRequest
{
    public string Query { get; set; }
    public string ResponseHtml { get; set; }
    public string ResponseText { get; set; }
}
