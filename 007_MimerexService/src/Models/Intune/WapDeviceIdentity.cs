/*
 * A flat data shape for one device identity record. It holds hardware identifiers such as serial
 * number, product key, manufacturer and model, plus enrollment state, user fields and ids tying it
 * to other device records. Every field is a string except the nullable DateTimeOffset contact
 * time, so a missing value shows as null.
 */
using System;

namespace Mimerex.Service.Models.Intune
{
    internal class WapDeviceIdentity
    {
        public string Id { get; set; }
        public string GroupTag { get; set; }
        public string PurchaseOrderIdentifier { get; set; }
        public string SerialNumber { get; set; }
        public string ProductKey { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string EnrollmentState { get; set; }
        /// <summary>
        /// The only time field; it is null when no contact time was supplied.
        /// </summary>
        public DateTimeOffset? lastContactedDateTime { get; set; }
        public string AddressableUserName { get; set; }
        public string UserPrincipalName { get; set; }
        public string ResourceName { get; set; }
        public string SkuNumber { get; set; }
        public string SystemFamily { get; set; }
        public string AzureActiveDirectoryDeviceId { get; set; }
        public string ManagedDeviceId { get; set; }
        public string DisplayName { get; set; }

    }
}
