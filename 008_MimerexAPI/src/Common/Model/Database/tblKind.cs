/*
 * Holds a dbo.tblKind row for Dapper.Contrib, keyed by the generated intKindId, and names the
 * numbers used for kind codes (KindCode) and for bits in intFlags (KindFlags). The enums are not
 * mapped to columns: intKindCode and intFlags are nullable ints, so code casts between them and
 * the enums. IsSystem is worked out from intKindCode and, because it is [Computed], is left out of
 * Insert and Update.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblKind")]
    public partial class tblKind
    {
        /// <summary>
        /// Name is 0, so default(KindCode) reads as Name. Five pairs share a value: SerialNo and
        /// ComputerSerialNr at 12, Model and ComputerModel at 96, and the aliases at 145, 178 and
        /// 191. ToString on any of these may give either name.
        /// </summary>
        public enum KindCode
        {
            Name = 0,
            HostName = 3,
            SerialNo = 12,
            ComputerSerialNr = 12,
            Manufacturer = 16,
            Supplier = 38,
            PurchaseDate = 40,
            PCDescription = 42,
            Email = 46,
            OrganizationName = 48,
            LoginName = 54,
            BIOS_SerialNumber = 87,
            Model = 96,
            ComputerModel = 96,
            WarrantyUntil = 106,
            AccountIsDisabled = 144,
            PersonResponsibleForAsset = 145,
            ResponsibleUser = PersonResponsibleForAsset,
            ComputerMacAddresses = 153,
            MimerexAgentDeviceID = 177,
            AM_AssetCheck_Status = 178,
            ReasonForNotFound = 179,
            AMAgentLastCheckIn = 190,
            StatusAssetAssignment = 191,
            /// <summary>
            /// From 10000 the numbers mostly run one by one, but no member has 10010, 10021 or
            /// 10030 to 10033. Casting 10010 to KindCode gives an unnamed value whose ToString is
            /// "10010".
            /// </summary>
            AMKIND_CATALOG_PRODUCT = 10000,
            AM_AssetCheck_CheckDate = 10001,
            AM_AssetCheck_CheckedByPersonId = 10002,
            AM_LastInventoryDate = 10003,
            AM_Recipient = 10004,
            AzureSqlDatabase = 10005,
            AzureSqlServer = 10006,
            CheckNote = 10007,
            City = 10008,
            Company = 10009,
            ConfirmAccepted = StatusAssetAssignment,
            Country = 10011,
            Department = 10012,
            IdAssetAdminNote = 10013,
            IdAssetInventoryCode = 10014,
            IdAssetNumberKind = 10015,
            IdAssetSerialNumber = 10016,
            IdNotFoundAssetReason = 10017,
            KindMoveToObjectComment = 10018,
            KindRelatedNodes = 10019,
            LastCheckedDate = 10020,
            MarkLastFoundYesNo = AM_AssetCheck_Status,
            ObjectName = 10022,
            PersonalNumber = 10023,
            Price = 10024,
            ResourceGroup = 10025,
            Room = 10026,
            Scim_UserEmails = 10027,
            Scim_UserId = 10028,
            Scim_UserIdExternal = 10029,
            SoftwareProfileAssetCheckConfirmationNotNeeded = 10034,
            SoftwareProfileAssetCheckConfirmationOnly = 10035,
            Street = 10036,
            TFLD_ICARACT = 10037,
            TFLD_IFAX = 10038,
            TFLD_IHOME_PHONE = 10039,
            TFLD_IMOBIL = 10040,
            TFLD_IPAGER = 10041,
            TFLD_IPHONE = 10042,
            User = 10043,
            Username = 10044
        }

        /// <summary>
        /// The bits combine: an intFlags of 10 is ValueList | Calculated. Testing a bit needs a
        /// cast such as ((KindFlags)(intFlags ?? 0)).HasFlag(KindFlags.ValueList). NoInherit and
        /// NonInherted are the same bit.
        /// </summary>
        [Flags]
        public enum KindFlags
        {
            NoInherit = 1,
            NonInherted = NoInherit,
            ValueList = 2,
            ValueFromKind = 4,
            // A property whose value the system computes (the editor does not inherit it by
            // default); the next bit.
            Calculated = 8
        }

        public virtual bool bolGlobalScope { get; set; }

        public virtual bool bolUnique { get; set; }

        public virtual bool bSelectOnly { get; set; }

        public virtual bool CannotReadAll { get; set; }

        public virtual bool CanReadAll { get; set; }

        public virtual string Category { get; set; }

        public virtual bool CleanValueByCopying { get; set; }

        public virtual string ColumnName { get; set; }

        public virtual int? intFlags { get; set; }

        /// <summary>
        /// A kind code of 0 (KindCode.Name) still counts as set, so IsSystem is true for it; only
        /// null makes IsSystem false.
        /// </summary>
        public virtual int? intKindCode { get; set; }

        [Key]
        public virtual int intKindId { get; set; }

        public virtual int? intOrder { get; set; }

        public virtual int KindDataTypeId { get; set; }

        public virtual int? lintValueKindId { get; set; }

        public virtual string LocalizedName { get; set; }

        public virtual int? Precision { get; set; }

        public virtual bool RequiredForAllClasses { get; set; }

        public virtual string txtName { get; set; }

        /// <summary>A property with a kind code is one of the system's own (as the property grid reads it).</summary>
        [Computed]
        public bool IsSystem => intKindCode != null;
    }
}
