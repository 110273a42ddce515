using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    /// <summary>
    /// SwInstallation query model
    /// </summary>
    [DataContract]
    public class SwInstallation : QueryModelBase
    {
        /// <summary>
        /// Cost_x0020_center
        /// </summary>
        [DataMember(Name = "Cost_x0020_center")]
        public virtual string CostCenter { get; set; }

        /// <summary>
        /// Detected_x0020_product_x0020_name
        /// </summary>
        [DataMember(Name = "Detected_x0020_product_x0020_name")]
        public virtual string DetectedProductName { get; set; }

        /// <summary>
        /// Detected_x0020_product_x0020_version
        /// </summary>
        [DataMember(Name = "Detected_x0020_product_x0020_version")]
        public virtual string DetectedProductVersion { get; set; }

        /// <summary>
        /// Installation_x0020_status
        /// </summary>
        [DataMember(Name = "Installation_x0020_status")]
        public virtual string InstallationStatus { get; set; }

        /// <summary>
        /// Installed
        /// </summary>
        [DataMember(Name = "Installed")]
        public virtual DateTimeOffset? Installed { get; set; }

        /// <summary>
        /// Installed_x0020__x002D__x0020_Month_x0020_from
        /// </summary>
        [DataMember(Name = "Installed_x0020__x002D__x0020_Month_x0020_from")]
        public virtual DateTimeOffset? InstalledMonthFrom { get; set; }

        /// <summary>
        /// License
        /// </summary>
        [DataMember(Name = "License")]
        public virtual string License { get; set; }

        /// <summary>
        /// License_x0020_status
        /// </summary>
        [DataMember(Name = "License_x0020_status")]
        public virtual string LicenseStatus { get; set; }

        /// <summary>
        /// License_x0020_status_x0020__x002D__x0020_detailed
        /// </summary>
        [DataMember(Name = "License_x0020_status_x0020__x002D__x0020_detailed")]
        public virtual string LicenseStatusDetailed { get; set; }

        /// <summary>
        /// License_x0020_type
        /// </summary>
        [DataMember(Name = "License_x0020_type")]
        public virtual string LicenseType { get; set; }

        /// <summary>
        /// Number_x0020_of_x0020_assigned_x0020_licenses
        /// </summary>
        [DataMember(Name = "Number_x0020_of_x0020_assigned_x0020_licenses")]
        public virtual int NumberOfAssignedLicenses { get; set; }

        /// <summary>
        /// Object_x0020_id
        /// </summary>
        [DataMember(Name = "Object_x0020_id")]
        public virtual int ObjectId { get; set; }

        /// <summary>
        /// Operating_x0020_system
        /// </summary>
        [DataMember(Name = "Operating_x0020_system")]
        public virtual string OperatingSystem { get; set; }

        /// <summary>
        /// Product
        /// </summary>
        [DataMember(Name = "Product")]
        public virtual string Product { get; set; }

        /// <summary>
        /// Product_x0020_found_x0020__x0028_UTC_x0029_
        /// </summary>
        [DataMember(Name = "Product_x0020_found_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? ProductFoundUTC { get; set; }

        /// <summary>
        /// Product_x0020_found_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_
        /// </summary>
        [DataMember(Name = "Product_x0020_found_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? ProductFoundDateMonthStartingUTC { get; set; }

        /// <summary>
        /// Product_x0020_type
        /// </summary>
        [DataMember(Name = "Product_x0020_type")]
        public virtual string ProductType { get; set; }

        /// <summary>
        /// Profile_x0020_status
        /// </summary>
        [DataMember(Name = "Profile_x0020_status")]
        public virtual string ProfileStatus { get; set; }

        /// <summary>
        /// Software_x0020_uninstallation_x0020_detected_x0020__x0028_UTC_x0029_
        /// </summary>
        [DataMember(Name = "Software_x0020_uninstallation_x0020_detected_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? SoftwareUninstallationDetectedUTC { get; set; }

        /// <summary>
        /// Uninstallation_x0020_detected_x0020__x002D__x0020_Month_x0020_from_x0020__x0028_UTC_x0029_
        /// </summary>
        [DataMember(Name = "Uninstallation_x0020_detected_x0020__x002D__x0020_Month_x0020_from_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? UninstallationDetectedMonthFromUTC { get; set; }

        /// <summary>
        /// Uninstalled
        /// </summary>
        [DataMember(Name = "Uninstalled")]
        public virtual DateTimeOffset? Uninstalled { get; set; }

        /// <summary>
        /// Uninstalled_x0020__x002D__x0020_Month_x0020_from
        /// </summary>
        [DataMember(Name = "Uninstalled_x0020__x002D__x0020_Month_x0020_from")]
        public virtual DateTimeOffset? UninstalledMonthFrom { get; set; }

        /// <summary>
        /// User
        /// </summary>
        [DataMember(Name = "User")]
        public virtual string User { get; set; }

        /// <summary>
        /// User_x0020_object_x0020_id
        /// </summary>
        [DataMember(Name = "User_x0020_object_x0020_id")]
        public virtual int? UserObjectId { get; set; }
    }
}
