/*
 * A generic envelope for a paged OData JSON response. Newtonsoft maps the @odata-prefixed keys to
 * metadata, count and next-page link, and the value key to Value; NextLink stays null when the
 * response has no next link.
 */
using Newtonsoft.Json;

namespace Mimerex.Service.Models.Intune
{
    internal class OData<T>
    {
        [JsonProperty("@odata.context")]
        public string Metadata { get; set; }

        [JsonProperty("@odata.count")]
        public int Count { get; set; }

        [JsonProperty("value")]
        public T Value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string NextLink { get; set; }
    }
}
