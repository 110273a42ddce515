/*
 * Holds the agent's persisted state: the device id, the authentication code, the last auto-update
 * time, the REST contact interval in minutes, and the proxy settings. The two value constructors
 * keep ProxySettings non-null. The copy constructor gives the copy its own ProxySettings object,
 * so changes to one model's proxy fields do not show up in the other.
 */
using Mimerex.AgentService.Models.Options;
using System.Text.Json.Serialization;

namespace Mimerex.AgentService.Models
{
    public class AgentStateModel
    {
        public string? MimerexAgentDeviceId { get; set; }
        public string? AuthenticationCode { get; set; }
        public DateTime LastAutoUpdateDate { get; set; }
        public int RestApiContactIntervalMinutes { get; set; }
        /// <summary>
        /// Starts as a fresh instance so a model built with the parameterless constructor already
        /// has non-null proxy settings.
        /// </summary>
        public ProxySettings ProxySettings { get; set; } = new();

        public AgentStateModel()
        {

        }

        public AgentStateModel(string? mimerexAgentDeviceId, string? authenticationCode, DateTime lastAutoUpdateDate, int restApiContactIntervalMinutes, ProxySettings proxyOptions) : this()
        {
            MimerexAgentDeviceId = mimerexAgentDeviceId;
            AuthenticationCode = authenticationCode;
            LastAutoUpdateDate = lastAutoUpdateDate;
            RestApiContactIntervalMinutes = restApiContactIntervalMinutes;

            // A null proxyOptions falls back to a default instance instead of leaving the property
            // null.
            ProxySettings = proxyOptions ?? new ProxySettings();
        }

        /// <summary>
        /// Copy constructor for AgentStateModel
        /// </summary>
        public AgentStateModel(AgentStateModel other)
        {
            // Throws ArgumentNullException for a null source before any field is read.
            ArgumentNullException.ThrowIfNull(other, nameof(other));

            MimerexAgentDeviceId = other.MimerexAgentDeviceId;
            AuthenticationCode = other.AuthenticationCode;
            LastAutoUpdateDate = other.LastAutoUpdateDate;
            RestApiContactIntervalMinutes = other.RestApiContactIntervalMinutes;
            // Builds a new ProxySettings field by field rather than sharing other's instance. This
            // reads other.ProxySettings directly, so the source's ProxySettings must be non-null.
            ProxySettings = new ProxySettings
            {
                Enabled = other.ProxySettings.Enabled,
                ServerAddress = other.ProxySettings.ServerAddress,
                PortNumber = other.ProxySettings.PortNumber,
                AuthenticationType = other.ProxySettings.AuthenticationType,
                Username = other.ProxySettings.Username,
                Password = other.ProxySettings.Password,
                Domain = other.ProxySettings.Domain
            };
        }
    }
}
