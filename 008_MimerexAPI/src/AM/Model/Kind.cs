using System;

namespace Mimerex.API.AM.Model
{
    /// <summary>
    /// Codes of asset property kinds and their data types.
    /// </summary>
    public static class Kind
    {
        /// <summary>
        /// Represents an enumeration of kind codes.
        /// </summary>
        public enum KindCode
        {
            /// <summary>
            /// -1 stands for no kind; 0 is a real kind, Name.
            /// </summary>
            Null = -1,
            /// <summary>
            /// The numbers are stored ids with gaps; never renumber them or fill the gaps.
            /// </summary>
            Name = 0,
            HostName = 3,
            Note = 6,
            Place = 7,
            TypeDesignation = 10,
            InventoryNo = 11,
            SerialNo = 12,
            PackingSlipNo = 13,
            Port = 14,
            Manufacturer = 16,
            Type = 17,
            Frequency = 18,
            RefreshMax = 19,
            Version = 23,
            Supplier = 38,
            PurchaseDate = 40,
            Warranty = 41,
            PcDescription = 42,
            Email = 46,
            OrganizationName = 48,
            Size = 50,
            LoginName = 54,
            VideoRam = 55,
            Centre = 57,
            MACAddress = 61,
            IPAddress = 62,
            DnsDomain = 63,
            Interface = 68,
            UserPersonalId = 74,
            ComputerKind = 78,
            BIOS_SN = 87,
            RAMSlots = 93,
            Model = 96,
            ChassisType = 98,
            PartOfDomain = 99,
            Quantity = 100,
            Category = 101,
            AssetNo = 102,
            LastFoundAssetCheck = 103,
            WarrantyUntil = 106,
            IMEI = 122,
            VmHostName = 137,
            LastLoggedUser = 139,
            NumberOfLogicalProcessors = 140,
            PersonResponsibleForAsset = 145,
            RAMCapacityInGB = 147,
            TotalStorageSpaceInGB = 148,
            HdQuantity = 149,
            Procesor = 150,
            ProcesorQuantity = 151,
            OperatingSystem = 152,
            MACAddresses = 153,
            IPAddresses = 154,
            GraphicCard = 155,
            NumberOfCores = 156,
            IntuneDeviceId = 166,
            UserUpn = 167,
            IntuneLastCheckIn = 168,
            MimerexAgentDeviceId = 177,
            StatusAssetCheck = 178,
            ReasonForNotBeingFoundAssetCheck = 179,
            NoteForAdministratorAssetCheck = 180,
            JamfDeviceId = 182,
            JamfLastCheckIn = 183,
            LansweeperDeviceId = 184,
            LansweeperLastCheckIn = 185,
            LansweeperSiteId = 186,
            ZabbixDeviceId = 187,
            ZabbixLastCheckIn = 188,
            MsSccmDeviceId = 189,
            MimerexAgentLastCheckIn = 190,
            StatusAssetAssignment = 191,
            CommentForRecipientAssetAssignment = 192,
            SupportServices = 193,
            Availability = 194,
            Confidentiality = 195,
            Integrity = 196,
            TotalAssetValue = 197,
            RiskLevel = 198,
            AssetCyberSecurityCategory = 199,
            Ownership = 200,
            MonitorComputerLastScan = 201,
            LastScanDate = 202,
            CiscoMerakiDeviceId = 203,
            CiscoMerakiLastCheckIn = 204,
            SplashtopDeviceId = 205,
            TeamViewerGuid = 206,
            TeamViewerDeviceId = 207,
            TeamViewerLastCheckIn = 208,
            AdDomain = 209,
            PRTGDeviceId = 210,
            PRTGLastCheckIn = 211,
            /// <summary>
            /// Kinds the older comparers of Mimerex.Asset.Lib name; their stored ids are not known here,
            /// so they take ids from 212 up, after the last known one.
            /// </summary>
            tString_Caption = 212,
            Computer_ResourceSpecification_Vendor = 213,
            Computer_ResourceSpecification_Chassis = 214,
            Computer_ResourceSpecification_MemoryInstalled = 215,
            Computer_ResourceSpecification_BIOS = 216,
            Computer_ResourceSpecification_Processor = 217,
            Computer_ResourceSpecification_BaseBoard = 218,
            _ItemSerialNumber = 219,
            Computer_HW_Specification_LastHwDetection = 220,
            Computer_HW_Specification_LastBiosDetection = 221,
            Computer_HW_Specification_LastSwDetection = 222,
            Computer_HW_Specification_LastLicsDetection = 223,
            Computer_HW_Specification_LastUserDetection = 224,
            Computer_HW_Specification_LastPersDetection = 225,
            Computer_HW_Specification_LastPackDetection = 226,
            Computer_HW_Specification_LastSetupDetection = 227,
            Computer_HW_Specification_LastCompanyDetection = 228,
            Computer_OsNameOnly = 229,
            Computer_OsRelease = 230,
            Computer_OsServicePackVersion = 231,
            Computer_ResourceSpecification_LogicalCpusCount = 232,
            Computer_OS_MachineType = 233,
            Device_Monitor_SerialNumber = 234,
            Device_Monitor_Caption = 235,
            Computer_Device_DisplayResolution = 236,
            Device_Monitor_Manufacturer = 237,
            /// <summary>
            /// The kinds whose values name a user, department, location or corporation, under the
            /// names the REST API uses: the person responsible (as 019's older PropertyService
            /// reads it), tblKind's Department and Company, and Place.
            /// </summary>
            Users = PersonResponsibleForAsset,
            Departments = Common.Model.Database.tblKind.KindCode.Department,
            Locations = Place,
            Corporations = Common.Model.Database.tblKind.KindCode.Company,
            /// <summary>
            /// Kinds 007 names whose stored ids are not known here: ids from 238 up, after the last
            /// one taken above (Database/099_data.sql adds their rows). The other kinds 007's Intune
            /// and asset-assignment code names stand above under their own names (one name a value:
            /// the scan comparers read names back through ToString).
            /// </summary>
            Intune_NotSyncedSince = 238,
            Intune_NotSyncedReason = 239,
            AssetAssignment = 240,
            AssetCheck_Email_AssetCheckRequest = 241,
            NotificationAboutAssetHandoverBySenderWithProtocol = 242,
            /// <summary>
            /// The state kinds of a recognized device that the property suggestions leave out,
            /// by the web app's names; ids of their own after the last one taken.
            /// </summary>
            StateCode = 243,
            StateCodeOid = 244,
        }

        /// <summary>
        /// The value type a property kind holds.
        /// </summary>
        public enum DataType
        {
            KindNone = 0,
            KindText = 1,
            KindDate = 2,
            KindFloat = 3,
            KindUser = 4,
            Text = KindText,
            DateTime = KindDate,
            Number = KindFloat,
            UserList = KindUser,
        }
    }
}
