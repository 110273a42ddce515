using System;
using System.Runtime.Serialization;

namespace Mimerex.RestApi.Models.Query
{
    /// <summary>
    /// SwLicense query model
    /// </summary>
    [DataContract]
    public class SwLicense : QueryModelBase
    {
        /// <summary>
        /// Assignment_x0020_status
        /// </summary>
        [DataMember(Name = "Assignment_x0020_status")]
        public virtual string AssignmentStatus { get; set; }

        /// <summary>
        /// Computer
        /// </summary>
        [DataMember(Name = "Computer")]
        public virtual string Computer { get; set; }

        /// <summary>
        /// Cost_x0020_center
        /// </summary>
        [DataMember(Name = "Cost_x0020_center")]
        public virtual string CostCenter { get; set; }

        /// <summary>
        /// Count
        /// </summary>
        [DataMember(Name = "Count")]
        public virtual int? Count { get; set; }

        /// <summary>
        /// Created_x0020_by
        /// </summary>
        [DataMember(Name = "Created_x0020_by")]
        public virtual string CreatedBy { get; set; }

        /// <summary>
        /// Created_x0020_by_x0020_ID
        /// </summary>
        [DataMember(Name = "Created_x0020_by_x0020_ID")]
        public virtual int? CreatedByID { get; set; }

        /// <summary>
        /// Creation_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_
        /// </summary>
        [DataMember(Name = "Creation_x0020_date_x0020__x002D__x0020_Month_x0020_starting_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? CreationDateMonthStartingUTC { get; set; }

        /// <summary>
        /// Creation_x0020_date_x0020__x0028_UTC_x0029_
        /// </summary>
        [DataMember(Name = "Creation_x0020_date_x0020__x0028_UTC_x0029_")]
        public virtual DateTimeOffset? CreationDateUTC { get; set; }

        /// <summary>
        /// License_x0020_activation_x0020_key
        /// </summary>
        [DataMember(Name = "License_x0020_activation_x0020_key")]
        public virtual string LicenseActivationKey { get; set; }

        /// <summary>
        /// License_x0020_inventory_x0020_number
        /// </summary>
        [DataMember(Name = "License_x0020_inventory_x0020_number")]
        public virtual string LicenseInventoryNumber { get; set; }

        /// <summary>
        /// License_x0020_model
        /// </summary>
        [DataMember(Name = "License_x0020_model")]
        public virtual string LicenseModel { get; set; }

        /// <summary>
        /// License_x0020_name
        /// </summary>
        [DataMember(Name = "License_x0020_name")]
        public virtual string LicenseName { get; set; }

        /// <summary>
        /// License_x0020_type
        /// </summary>
        [DataMember(Name = "License_x0020_type")]
        public virtual string LicenseType { get; set; }

        /// <summary>
        /// Object_x0020_id
        /// </summary>
        [DataMember(Name = "Object_x0020_id")]
        public virtual int? ObjectId { get; set; }

        /// <summary>
        /// Product
        /// </summary>
        [DataMember(Name = "Product")]
        public virtual string Product { get; set; }

        /// <summary>
        /// Product_x0020_type
        /// </summary>
        [DataMember(Name = "Product_x0020_type")]
        public virtual string ProductType { get; set; }

        /// <summary>
        /// Upgrade_x002F_Support_x0020_to
        /// </summary>
        [DataMember(Name = "Upgrade_x002F_Support_x0020_to")]
        public virtual DateTimeOffset? UpgradeSupportTo { get; set; }

        /// <summary>
        /// User
        /// </summary>
        [DataMember(Name = "User")]
        public virtual string User { get; set; }

        /// <summary>
        /// Valid_x0020_from
        /// </summary>
        [DataMember(Name = "Valid_x0020_from")]
        public virtual DateTimeOffset ValidFrom { get; set; }

        /// <summary>
        /// Valid_x0020_to
        /// </summary>
        [DataMember(Name = "Valid_x0020_to")]
        public virtual DateTimeOffset? ValidTo { get; set; }
    }
}
