using System.Collections.Generic;

namespace Mimerex.RestApi.Models.Connectors.AzureDevOps
{
    /// <summary>
    /// DevOps connector settings
    /// </summary>
    public class DevOpsSettingsModel
    {
        /// <summary>
        /// DevOps instance url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// DevOps pat token
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// status mapping configuration
        /// </summary>
        public Dictionary<string, string> StatusMap { get; set; }
        /// <summary>
        /// ConnectorType has no documentation and is not used by the other settings. Url and
        /// AccessToken are required for the connector to reach the instance.
        /// </summary>
        public string ConnectorType { get; set; }

    }
}
