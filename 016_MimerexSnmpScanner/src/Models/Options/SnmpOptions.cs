using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;

namespace Mimerex.Snmp.Scanner.Models.Options
{
    /// <summary>
    /// Settings of the "Snmp" section.
    /// </summary>
    public class SnmpOptions
    {
        /// <summary>
        /// UDP port the devices' SNMP agents listen on.
        /// </summary>
        public int Port { get; set; } = 161;

        /// <summary>
        /// Credentials tried in turn on each device until one gets its description.
        /// </summary>
        public List<CredentialOptions> Credentials { get; set; } = new();
    }

    /// <summary>
    /// SNMP credentials: a community (v1, v2c) or a user name (v3).
    /// </summary>
    public class CredentialOptions
    {
        /// <summary>
        /// Community name; for SNMP v3 the user name.
        /// </summary>
        public string CommunityName { get; set; }

        /// <summary>
        /// SNMP version: V1, V2 (v2c) or V3.
        /// </summary>
        public VersionCode VersionCode { get; set; } = VersionCode.V2;

        /// <summary>
        /// SNMP v3 privacy provider (not read from the settings).
        /// </summary>
        public IPrivacyProvider? PrivacyProvider { get; set; }
    }
}
