/*
 * Holds one device record whose raw fields carry IntuneFieldAttribute, next to the locally stored
 * sync time and principal name. OS, MacAddresses and DeviceType are computed from the raw fields.
 * PropertyMap lists, for each device type, which member name feeds which kind code, with behaviour
 * flags or a scaling coefficient. WasChangedInIntune compares the sync time and principal name
 * with their Am counterparts to decide whether the record differs. ClassMap links class codes to
 * device types, and GetFirstClassIdForDeviceType reads that map in reverse.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.APIRefitInternal.ObjectPropertyApi.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.API.Common.Model.Database.tblClass;
using static Mimerex.Service.Models.Intune.ScannerProperty;

namespace Mimerex.Service.Models.Intune
{
    internal class ManagedDevice
    {



        public int? NodeId { get; set; }

        public int? ClassId { get; set; }
        
        public bool ImportDuplicateAlert { get; set; }

        [IntuneFieldAttribute]
        public string Id { get; set; }

        public DateTime? LastSyncDateTime { get; set; }
        
        /// <summary>
        /// Local counterpart of LastSyncDateTime; WasChangedInIntune counts any difference as a
        /// change, including one side being null, but not two nulls.
        /// </summary>
        public DateTime? AmLastSyncDateTime { get; set; }

        [IntuneFieldAttribute]
        public string DeviceName { get; set; }

        [IntuneFieldAttribute]
        public string DeviceCategoryDisplayName { get; set; }

        [IntuneFieldAttribute]
        public string ManagedDeviceOwnerType { get; set; }

        [IntuneFieldAttribute]
        public string OperatingSystem { get; set; }

        [IntuneFieldAttribute]
        public string OsVersion { get; set; }
        /// <summary>
        /// string.Join treats a null part as empty and Trim removes the stray space. So "Windows"
        /// and "10.0" give "Windows 10.0", a null OperatingSystem with "10.0" gives "10.0", and
        /// both null give an empty string.
        /// </summary>
        public string OS => string.Join(" ", OperatingSystem, OsVersion).Trim();

        
        public string UserPrincipalName { get; set; }
        /// <summary>
        /// Counterpart of UserPrincipalName; WasChangedInIntune treats null and empty as equal when
        /// comparing the two.
        /// </summary>
        public string AmUserPrincipalName { get; set; }

        [IntuneFieldAttribute]
        public string Model { get; set; }

        [IntuneFieldAttribute]
        public string Manufacturer { get; set; }

        [IntuneFieldAttribute]
        public string Imei { get; set; }

        [IntuneFieldAttribute]
        public string SerialNumber { get; set; }

        [IntuneFieldAttribute]
        public string WiFiMacAddress { get; set; }

        [IntuneFieldAttribute]
        public long? TotalStorageSpaceInBytes { get; set; }
        /// <summary>
        /// Lists Ethernet first, then Wi-Fi, drops null or empty entries, formats the rest with
        /// FormatMAC and joins them with "; ". For example, a null Ethernet address with Wi-Fi
        /// "a1b2c3d4e5f6" gives "A1:B2:C3:D4:E5:F6", and two empty entries give an empty string.
        /// </summary>
        public string MacAddresses
        {
            get
            {
                var id = new List<string>
                {
                    EthernetMacAddress,
                    WiFiMacAddress
                };
                return string.Join("; ", id.Where(x => !string.IsNullOrEmpty(x)).Select(x => FormatMAC(x)));
            }
        }

        [IntuneFieldAttribute]
        public string EthernetMacAddress { get; set; }

        [IntuneFieldAttribute]
        public long? PhysicalMemoryInBytes { get; set; }

        [IntuneFieldAttribute]
        public string ComplianceState { get; set; }

        /// <summary>
        /// Lower-cases before matching, so "iOS" and "Android" map to Mobile. Every other value
        /// maps to Desktop, including a null OperatingSystem, because the discard arm also matches
        /// null.
        /// </summary>
        public ManagedDeviceType DeviceType {
            get
            {
                return OperatingSystem?.ToLower() switch
                {
                    "ios" => ManagedDeviceType.Mobile,
                    "android" => ManagedDeviceType.Mobile,
                    _ => ManagedDeviceType.Desktop
                };
            }
        }

        public HwInformation HardwareInformation { get; set; }

        /// <summary>
        /// Several class codes can share one device type; UcpPhablet is mapped to Desktop here, not
        /// Mobile.
        /// </summary>
        public static Dictionary<ClassCode, ManagedDeviceType> ClassMap = new()
        {
            { ClassCode.UcpMobilePhone, ManagedDeviceType.Mobile },
            { ClassCode.UcpTabletDevice, ManagedDeviceType.Mobile },
            { ClassCode.UcpComputer, ManagedDeviceType.Desktop },
            { ClassCode.UcpPhablet, ManagedDeviceType.Desktop }
        };

        /// <summary>
        /// Returns the first ClassMap key whose value matches the type, cast to int, or null if
        /// none matches. Dictionary promises no enumeration order, so which of several matching
        /// codes comes back depends on that order.
        /// </summary>
        public static int? GetFirstClassIdForDeviceType(ManagedDeviceType type)
        {
            foreach (var kvp in ClassMap)
            {
                if (kvp.Value == type)
                {
                    return (int)kvp.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// The strings are names of members of this class, including the computed OS and
        /// MacAddresses. Desktop lists SerialNumber twice so it feeds both the SerialNumber and
        /// BIOSSerialNumber kinds. The byte counts carry a coefficient of 1/1024³: through
        /// ScannerProperty's copy constructor, 17179869184 bytes becomes 16. Mobile adds Imei with
        /// TrimValue, and unlike Desktop it does not mark DeviceName AlwaysUpdate.
        /// </summary>
        public static Dictionary<ManagedDeviceType, List<ScannerProperty>> PropertyMap = new()
        {
                {
                    ManagedDeviceType.Desktop,
                    new List<ScannerProperty>
                    {
                        new ScannerProperty("Id", Kind.KindCode.Idenfifier,         Behavior.IsLocking | Behavior.TrimValue | Behavior.AlwaysUpdate),
                        new ScannerProperty("DeviceName", Kind.KindCode.ObjectName, Behavior.AlwaysUpdate),
                        new ScannerProperty("LastSyncDateTime", Kind.KindCode.LogDateTimeLastConnect, Behavior.AlwaysUpdate),
                        new ScannerProperty("OS", Kind.KindCode.OperationSystem),
                        new ScannerProperty("UserPrincipalName", Kind.KindCode.LoginName, Behavior.AlwaysUpdate),
                        new ScannerProperty("Model", Kind.KindCode.Model),
                        new ScannerProperty("Manufacturer", Kind.KindCode.Producer),
                        new ScannerProperty("SerialNumber", Kind.KindCode.SerialNumber),
                        new ScannerProperty("SerialNumber", Kind.KindCode.BIOSSerialNumber),
                        new ScannerProperty("MacAddresses", Kind.KindCode.MACAddresses),
                        new ScannerProperty("TotalStorageSpaceInBytes", Kind.KindCode.DiskSize, 1.0 / (1024 * 1024 * 1024)),
                        new ScannerProperty("PhysicalMemoryInBytes", Kind.KindCode.RAM, 1.0 / (1024 * 1024 * 1024))
                    }
                },
                {
                    ManagedDeviceType.Mobile,
                    new List<ScannerProperty>
                    {
                        new ScannerProperty("Id", Kind.KindCode.Idenfifier,         Behavior.IsLocking | Behavior.TrimValue | Behavior.AlwaysUpdate),
                        new ScannerProperty("Imei", Kind.KindCode.IMEI, Behavior.TrimValue),
                        new ScannerProperty("DeviceName", Kind.KindCode.ObjectName),
                        new ScannerProperty("LastSyncDateTime", Kind.KindCode.LogDateTimeLastConnect, Behavior.AlwaysUpdate),
                        new ScannerProperty("OS", Kind.KindCode.OperationSystem),
                        new ScannerProperty("UserPrincipalName", Kind.KindCode.LoginName, Behavior.AlwaysUpdate),
                        new ScannerProperty("Model", Kind.KindCode.Model),
                        new ScannerProperty("Manufacturer", Kind.KindCode.Producer),
                        new ScannerProperty("SerialNumber", Kind.KindCode.SerialNumber),
                        new ScannerProperty("MacAddresses", Kind.KindCode.MACAddresses),
                        new ScannerProperty("TotalStorageSpaceInBytes", Kind.KindCode.DiskSize, 1.0 / (1024 * 1024 * 1024)),
                        new ScannerProperty("PhysicalMemoryInBytes", Kind.KindCode.RAM, 1.0 / (1024 * 1024 * 1024))
                    }
                }
            };


                             /// <summary>
                             /// Only the sync time and the principal name are compared. For
                             /// example, equal sync times with UserPrincipalName null and
                             /// AmUserPrincipalName "" give false, while a sync time set on one
                             /// side and null on the other gives true.
                             /// </summary>
                             public bool WasChangedInIntune {
            get
            {
                if (LastSyncDateTime != AmLastSyncDateTime)
                {
                    return true;
                }
                if ((UserPrincipalName ?? "") != (AmUserPrincipalName ?? ""))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Null becomes empty. Only a 12-character string is split into colon-separated pairs and
        /// upper-cased, so "001a2b3c4d5e" gives "00:1A:2B:3C:4D:5E". Any other length, such as an
        /// already colon-separated 17-character value, is returned unchanged, keeping its case.
        /// </summary>
        static string FormatMAC(string mac)
        {
            if (mac == null)
            {
                return string.Empty;
            }
            if (mac.Length != 12)
            {
                return mac;
            }
            return $"{mac.Substring(0, 2)}:{mac.Substring(2, 2)}:{mac.Substring(4,2)}:{mac.Substring(6,2)}:{mac.Substring(8, 2)}:{mac.Substring(10,2)}".ToUpper();
        }
    }
}
