/*
 * Maps the admin-consent result to and from the JSON keys granted, tenantId, feature, error and
 * errorDescription through Newtonsoft.Json property names.
 */
namespace Mimerex.WebApp.Models
{
    using Newtonsoft.Json;

    public class AdminConsentModel
    {
        [JsonProperty("granted")]
        public bool Granted { get; set; }

        [JsonProperty("tenantId")]
        public int TenantId { get; set; }

        [JsonProperty("feature")]
        public string Feature { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }
    }
}
