/*
 * Proxy configuration for outgoing requests: an on/off flag, address, port, authentication mode
 * and credentials.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Mimerex.AgentService.Models.Options;

public class ProxySettings
{
    public const string Settings = "ProxySettings";

    public bool Enabled { get; set; }
    public int PortNumber { get; set; }
    public ProxyAuthenticationType AuthenticationType { get; set; }
    /// <summary>
    /// Returns "host:port", for example ServerAddress "proxy" with PortNumber 8080 gives
    /// "proxy:8080". It returns an empty string when the address is blank or the port is zero or
    /// negative.
    /// </summary>
    public string GetProxyAddress()
    {
        if (string.IsNullOrWhiteSpace(ServerAddress) || PortNumber <= 0)
            return string.Empty;

        return $"{ServerAddress}:{PortNumber}";
    }
    public string ServerAddress { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
}

/// <summary>
/// EnumMember values name each mode for DataContract serialization, and the attribute below makes
/// System.Text.Json read and write names instead of numbers.
/// </summary>
[DataContract]
[System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
public enum ProxyAuthenticationType
{
    [EnumMember(Value = "Anonymous")]
    Anonymous,

    [EnumMember(Value = "Windows")]
    Windows,

    [EnumMember(Value = "UserPass")]
    UserPass
}
