/*
 * Webhook payload naming a request and a person, serialized by Newtonsoft.Json as requestId and
 * personId.
 */
using Newtonsoft.Json;

namespace Mimerex.API.Common.Model.Webhook;

internal class UpdatedTicket
{
    [JsonProperty("requestId")]
    public int RequestId { get; set; }

    [JsonProperty("personId")]
    public int PersonId { get; set; }
}
