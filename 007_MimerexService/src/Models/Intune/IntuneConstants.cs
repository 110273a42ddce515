/*
 * Holds the Microsoft Graph token scope, the stable and beta deviceManagement base URLs, and the
 * compliance state strings compared against device records.
 */
namespace Mimerex.Service.Models.Intune;

internal class IntuneConstants
{
    public const string GraphApiScopeUrl = "https://graph.microsoft.com/.default";
    public const string GraphApiDeviceEndpointUrl = "https://graph.microsoft.com/v1.0/deviceManagement";
    public const string GraphApiDeviceEndpointBetaUrl = "https://graph.microsoft.com/beta/deviceManagement";

    public class ComplianceState
    {
        public const string Compliant = "compliant";
        public const string Unknown = "unknown";
        public const string Noncompliant = "noncompliant";
        public const string Conflict = "conflict";
        public const string Error = "error";
        public const string InGracePeriod = "inGracePeriod";
        public const string ConfigManager = "configManager";

        /// <summary>
        /// A null state counts as compliant; noncompliant, conflict, error and any unlisted or
        /// differently cased string do not.
        /// </summary>
        public static bool IsCompliantState(string? state) =>
            state == null || state == Compliant || state == Unknown || state == InGracePeriod || state == ConfigManager;
    }
}
