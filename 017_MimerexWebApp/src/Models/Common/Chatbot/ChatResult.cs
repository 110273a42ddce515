using Mimerex.API.Utils;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Common.Chatbot;

public class ChatResult
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Text { get; set; }

    /// <summary>
    /// Ignored by both JSON serializers and by the Ignore attribute, so the link never appears in
    /// serialized chat output.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [JsonIgnore]
    [Ignore]
    public string Url { get; set; }
}

public class ChatTicketResult : ChatResult
{
    public string Tag { get; set; }
    public string Requester { get; set; }
    public string Service { get; set; }
    public string State { get; set; }
}

public class ServiceChatResult : ChatResult
{
    /// <summary>Whether the chatbot may create a ticket in the service (the service's custom column of that name).</summary>
    public bool EnableAIAgentTicketCreation { get; set; }
}
