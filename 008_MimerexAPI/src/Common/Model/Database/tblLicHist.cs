/*
 * Holds a dbo.tblLicHist row for Dapper.Contrib, keyed by the generated intLicHistId, and names
 * the values of LicKindId and LicTypeId through LicenseKind and LicenseType. Those two columns are
 * plain ints, so code casts to and from the enums. A value with no member, such as 0 from an unset
 * property, casts without error to an unnamed enum value.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblLicHist")]
    public partial class tblLicHist
    {
        // The numbers are those of LicKindId and LicTypeId in the SQL: kind 1 per device, 2 per
        // user, 4 per processor (LicenseService lets 1 and 4 change into each other); type 1
        // normal, 2 unlimited, 3 floating (2 and 3 are not counted), 4 OEM.
        public enum LicenseKind
        {
            /// <summary>
            /// The members run from 1 to 5. PerComputer is the same value as PerDevice, and User
            /// and lhkUser are the same value as PerUser, so ToString on 1 or 2 may return any name
            /// that shares the value.
            /// </summary>
            PerDevice = 1,
            PerComputer = PerDevice,
            PerUser = 2,
            PerConnection = 3,
            PerProcessor = 4,
            PerPhysicalCore = 5,
            User = PerUser,
            lhkUser = PerUser
        }

        public enum LicenseType
        {
            /// <summary>
            /// Free is another name for UnlimitedVolume, both 2, so ToString on 2 may give either
            /// name.
            /// </summary>
            Normal = 1,
            UnlimitedVolume = 2,
            Free = UnlimitedVolume,
            Floating = 3,
            OEM = 4
        }

        public virtual bool AutoAssign { get; set; }

        public virtual string AutoAssignFilter { get; set; }

        public virtual bool AutoAssignNow { get; set; }

        public virtual bool CoverPackPartsWithoutPackageInstalled { get; set; }

        public virtual DateTime Created { get; set; }

        public virtual DateTime CreatedDate { get; set; }

        public virtual int CreatedPersonId { get; set; }

        public virtual DateTime dteDate { get; set; }

        public virtual DateTime? dteDateCreated { get; set; }

        public virtual DateTime? dteDateExpire { get; set; }

        public virtual DateTime? dteUpgradeTo { get; set; }

        public virtual bool HasActivationKeys { get; set; }

        public virtual bool HasCostCenters { get; set; }

        public virtual bool HasInventoryNumbers { get; set; }

        public virtual bool HasMemos { get; set; }

        public virtual int intGroupId { get; set; }

        [Key]
        public virtual int intLicHistId { get; set; }

        public virtual int intUserId { get; set; }

        public virtual DateTime? InvalidatedDate { get; set; }

        public virtual bool IsValid { get; set; }

        /// <summary>
        /// LicenseCount is nullable, so a row can carry NULL rather than 0 for it.
        /// </summary>
        public virtual int? LicenseCount { get; set; }

        public virtual int LicKindId { get; set; }

        public virtual int LicTypeId { get; set; }

        public virtual int lintProductId { get; set; }

        public virtual bool MultiAssign { get; set; }

        public virtual bool NoProductInstallation { get; set; }

        public virtual string Organization { get; set; }

        public virtual int OrganizationGroupId { get; set; }

        public virtual int? OrganizationNodeId { get; set; }

        public virtual string ProductNotes { get; set; }

        /// <summary>
        /// tblLicHistItems is a plain string property without [Computed], so Insert and Update
        /// write it as a column like the others.
        /// </summary>
        public virtual string tblLicHistItems { get; set; }

        public virtual string txtActivationKey { get; set; }

        public virtual string txtDepartment { get; set; }

        public virtual string txtInventoryNum { get; set; }

        public virtual string txtKey { get; set; }

        public virtual string txtLicName { get; set; }

        public virtual string txtMemo { get; set; }

        public virtual string txtUserName { get; set; }

        public virtual string UId { get; set; }
    }
}
