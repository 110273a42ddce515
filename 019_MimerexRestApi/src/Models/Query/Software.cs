using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    /// <summary>
    /// Software query model
    /// </summary>
    [DataContract]
    public class Software : QueryModelBase
    {
        /// <summary>
        /// Authorized
        /// </summary>
        [DataMember(Name = "Authorized")]
        public virtual bool? Authorized { get; set; }

        /// <summary>
        /// Category
        /// </summary>
        [DataMember(Name = "Category")]
        public virtual int? Category { get; set; }

        /// <summary>
        /// CDKey
        /// </summary>
        [DataMember(Name = "CDKey")]
        public virtual string CDKey { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        [DataMember(Name = "Comment")]
        public virtual string Comment { get; set; }

        /// <summary>
        /// ComputerNodeId
        /// </summary>
        [DataMember(Name = "ComputerNodeId")]
        public virtual int? ComputerNodeId { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [DataMember(Name = "Description")]
        public virtual string Description { get; set; }

        /// <summary>
        /// FirstInstallationDetected
        /// </summary>
        [DataMember(Name = "FirstInstallationDetected")]
        public virtual DateTimeOffset? FirstInstallationDetected { get; set; }

        /// <summary>
        /// Installed
        /// </summary>
        [DataMember(Name = "Installed")]
        public virtual DateTimeOffset? Installed { get; set; }

        /// <summary>
        /// LastDetectedProductName
        /// </summary>
        [DataMember(Name = "LastDetectedProductName")]
        public virtual string LastDetectedProductName { get; set; }

        /// <summary>
        /// LastDetectedProductVersion
        /// </summary>
        [DataMember(Name = "LastDetectedProductVersion")]
        public virtual string LastDetectedProductVersion { get; set; }

        /// <summary>
        /// LastDetectionDateTime
        /// </summary>
        [DataMember(Name = "LastDetectionDateTime")]
        public virtual DateTimeOffset? LastDetectionDateTime { get; set; }

        /// <summary>
        /// LicenceName
        /// </summary>
        [DataMember(Name = "LicenceName")]
        public virtual string LicenceName { get; set; }

        /// <summary>
        /// LicenseActivationKey
        /// </summary>
        [DataMember(Name = "LicenseActivationKey")]
        public virtual string LicenseActivationKey { get; set; }

        /// <summary>
        /// LicenseCertificateNumber
        /// </summary>
        [DataMember(Name = "LicenseCertificateNumber")]
        public virtual string LicenseCertificateNumber { get; set; }

        /// <summary>
        /// LicenseInventoryNumber
        /// </summary>
        [DataMember(Name = "LicenseInventoryNumber")]
        public virtual string LicenseInventoryNumber { get; set; }

        /// <summary>
        /// LicenseInvoiceNumber
        /// </summary>
        [DataMember(Name = "LicenseInvoiceNumber")]
        public virtual string LicenseInvoiceNumber { get; set; }

        /// <summary>
        /// NeedsLicense
        /// </summary>
        [DataMember(Name = "NeedsLicense")]
        public virtual int NeedsLicense { get; set; }

        /// <summary>
        /// ParentNodeId
        /// </summary>
        [DataMember(Name = "ParentNodeId")]
        public virtual int? ParentNodeId { get; set; }

        /// <summary>
        /// Product
        /// </summary>
        [DataMember(Name = "Product")]
        public virtual string Product { get; set; }

        /// <summary>
        /// Publisher
        /// </summary>
        [DataMember(Name = "Publisher")]
        public virtual string Publisher { get; set; }

        /// <summary>
        /// SoftwarePack
        /// </summary>
        [DataMember(Name = "SoftwarePack")]
        public virtual int SoftwarePack { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        [DataMember(Name = "Type")]
        public virtual int? Type { get; set; }

        /// <summary>
        /// User
        /// </summary>
        [DataMember(Name = "User")]
        public virtual int? User { get; set; }
    }
}
