/*
 * Defines two integer-coded enums nested in a static holder class: DataType, with four value
 * types, and KindCode, which names property kinds by fixed numbers. Every KindCode member has an
 * explicit value, so the codes are sparse, and reordering or inserting members leaves the existing
 * numbers unchanged.
 */
using System;

namespace Mimerex.Snmp.Scanner.Models
{
    public static class Kind
    {
        /// <summary>
        /// Numbering starts at 1, so default(DataType), which is 0, matches no named member.
        /// </summary>
        public enum DataType
        {
            Text = 1,
            Date = 2,
            Float = 3,
            User = 4
        }
        /// <summary>
        /// Name is 0, so an uninitialised KindCode reads as Name rather than Null; the singular
        /// MACAddress (61) and IPAddress (62) are separate codes from MACAddresses (153) and
        /// IPAddresses (154).
        /// </summary>
        public enum KindCode
        {
            /// <summary>
            /// Negative, so it cannot collide with any other member, since all the others are 0 or
            /// above.
            /// </summary>
            Null = -1,
            Name = 0,
            HostName = 3,
            Note = 6,
            Place = 7,
            TypeDesignation = 10,
            InventaryNo = 11,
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
            Description = 42,
            OrganizationName = 48,
            Size = 50,
            LoginName = 54,
            VideoRam = 55,
            Centre = 57,
            MACAddress = 61,
            IPAddress = 62,
            Domain = 63,
            Interface = 68,
            UserPersonalId = 74,
            ComputerKind = 78,
            BIOS_SN = 87,
            RAMSlots = 93,
            RAMUsedSlots = 94,
            MaxSize = 95,
            Model = 96,
            WakeUpType = 97,
            ChassisType = 98,
            PartOfDomain = 99,
            Quantity = 100,
            Category = 101,
            EvidentaryNo = 102,
            ProcessorId = 104,
            LandeskId = 105,
            WarrantyUntil = 106,
            IMEI = 122,
            VmHostName = 137,
            LastLoggedUser = 139,
            NumberOfLogicalProcessors = 140,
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
            TonerLevel = 169,
            SnmpScan = 170,
            SnmpLastScan = 171,
            /// <summary>
            /// Whether a network element is manageable. No source names its id: 172 is the first
            /// id after the scanner's own kinds, and unused in the kind list of the API (008).
            /// </summary>
            ManageableType = 172
        }
    }
}
