namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/graph/api/resources/intune-enrollment-windowsautopilotdeviceidentity?view=graph-rest-beta#properties
    /// </summary>
    internal class WapDeviceIdentityModel
    {
        /// <summary>
        /// Source-of-authority identifier of imported Autopilot device identity.
        /// </summary>
        /// <example>201234097038479</example>
        public string? Id { get; set; }

        /// <summary>
        /// Group tag of imported Autopilot device identity.
        /// </summary>
        public string? GroupTag { get; set; }

        /// <summary>
        /// Purchase order identifier of imported Autopilot device identity.
        /// </summary>
        public string? PurchaseOrderIdentifier { get; set; }

        /// <summary>
        /// Serial number of imported Autopilot device identity.
        /// </summary>
        /// <example>112233445566</example>
        public string? SerialNumber { get; set; }

        /// <summary>
        /// Product key of imported Autopilot device identity.
        /// </summary>
        public string? ProductKey { get; set; }

        /// <summary>
        /// Manufacturer of imported Autopilot device identity.
        /// </summary>
        /// <example>HP</example>
        public string? Manufacturer { get; set; }

        /// <summary>
        /// Model of imported Autopilot device identity.
        /// </summary>
        /// <example>HP Elite X2 1012 G1 Tablet</example>
        public string? Model { get; set; }

        /// <summary>
        /// Enrollment state of Autopilot device identity. Possible values are: notContacted, contacted, enrolled, pendingReset, failed, notEligible.
        /// </summary>
        public string? EnrollmentState { get; set; }

        /// <summary>
        /// Last contacted timestamp of imported Autopilot device identity. The timestamp type represents date and time information in ISO 8601 format and is always in UTC time. For example, midnight UTC on Jan 1, 2014 would look like this: '2014-01-01T00:00:00Z’
        /// </summary>
        /// <example>203-12-12T23:55:06.5586763+05:30</example>
        public DateTimeOffset? lastContactedDateTime { get; set; }

        /// <summary>
        /// Addressable user name of imported Autopilot device identity.
        /// </summary>
        public string? AddressableUserName { get; set; }

        /// <summary>
        /// User Principal Name (UPN) of imported Autopilot device identity.
        /// </summary>
        public string? UserPrincipalName { get; set; }

        /// <summary>
        /// Resource name of imported Autopilot device identity.
        /// </summary>
        /// <example>SystemTestVariant3</example>
        public string? ResourceName { get; set; }

        /// <summary>
        /// SKU number of imported Autopilot device identity.
        /// </summary>
        /// <example>XYZ123</example>
        public string? SkuNumber { get; set; }

        /// <summary>
        /// System Family of imported Autopilot device identity.
        /// </summary>
        /// <example>Windows10</example>
        public string? SystemFamily { get; set; }

        /// <summary>
        /// Azure Active Directory device ID of Autopilot device identity.
        /// </summary>
        /// <example>fbbd5cdf-8b16-4c1a-9b2f-8e68549e1c2f</example>
        public string? AzureActiveDirectoryDeviceId { get; set; }

        /// <summary>
        /// Managed device ID of Autopilot device identity.
        /// </summary>
        public string? ManagedDeviceId { get; set; }

        /// <summary>
        /// Display name of Autopilot device identity.
        /// </summary>
        public string? DisplayName { get; set; }
    }
}
