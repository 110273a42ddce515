using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Model pro Managed Devices v MS InTune
    /// https://learn.microsoft.com/en-us/graph/api/resources/intune-devices-manageddevice?view=graph-rest-beta#properties
    /// </summary>
    public class ManagedDeviceModel : IEquatable<ManagedDeviceModel>
    {
        /// <summary>
        /// NODE Id
        /// </summary>
        public int? NodeId { get; set; }

        /// <summary>
        /// Class Id
        /// </summary>
        public int? ClassId { get; set; }

        /// <summary>
        /// Příznak, že je třeba vyhlásit alert při importu
        /// </summary>
        public bool ImportDuplicateAlert { get; set; }

        /// <summary>
        /// Unique ID for the managed device.
        /// </summary>
        [IntuneField]
        public string? Id { get; set; }

        /// <summary>
        /// The date and time that the managed device last retrieved policy. The Timestamp type represents date and time information using ISO 8601 format and is always in UTC time.
        /// </summary>
        public DateTime? LastSyncDateTime { get; set; }

        /// <summary>
        /// Last sync date Mimerex value
        /// </summary>
        public DateTime? AmLastSyncDateTime { get; set; }


        /// <summary>
        /// Name of the device.
        /// </summary>
        [IntuneField]
        public string? DeviceName { get; set; }

        /// <summary>
        /// Device category display name
        /// </summary>
        [IntuneField]
        public string? DeviceCategoryDisplayName { get; set; }

        /// <summary>
        /// Ownership of hardware - Personal, Company
        /// </summary>
        [IntuneField]
        public string? ManagedDeviceOwnerType { get; set; }

        /// <summary>
        /// Operating system of the device. Windows, iOS, Android..
        /// </summary>
        [IntuneField]
        public string? OperatingSystem { get; set; }

        /// <summary>
        /// Operating system version of the device.
        /// </summary>
        [IntuneField]
        public string? OsVersion { get; set; }

        /// <summary>
        /// The userPrincipalName (UPN) of the user the device is enrolled for. The userPrincipalName property tells you the name of the user account the person uses to sign in during device enrollment.
        /// </summary>
        public string? UserPrincipalName { get; set; }

        /// <summary>
        /// Mimerex upn of user
        /// </summary>
        public string? AmUserPrincipalName { get; set; }

        /// <summary>
        /// Model of the device.
        /// </summary>
        [IntuneField]
        public string? Model { get; set; }

        /// <summary>
        /// Manufacturer of the device.
        /// </summary>
        [IntuneField]
        public string? Manufacturer { get; set; }

        /// <summary>
        /// IMEI.
        /// </summary>
        [IntuneField]
        public string? Imei { get; set; }

        /// <summary>
        /// Serial number of the device.
        /// </summary>
        [IntuneField]
        public string? SerialNumber { get; set; }

        /// <summary>
        /// Hardware Windows Wi-Fi MAC address.
        /// </summary>
        [IntuneField]
        public string? WiFiMacAddress { get; set; }

        /// <summary>
        /// Total Storage in bytes
        /// </summary>
        /// <remarks>
        /// Intune udává v byte jako bigint
        /// </remarks>
        [IntuneField]
        public long? TotalStorageSpaceInBytes { get; set; }

        /// <summary>
        /// Hardware Windows Ethernet MAC address.
        /// </summary>
        [IntuneField]
        public string? EthernetMacAddress { get; set; }

        /// <summary>
        /// Total amount of physical memory in bytes
        /// </summary>
        /// <remarks>
        /// Intune udává v byte jako bigint
        /// </remarks>
        [IntuneField]
        public long? PhysicalMemoryInBytes { get; set; }

        /// <summary>
        /// Compliance state in Intune
        /// </summary>
        [IntuneField]
        public string? ComplianceState { get; set; }

        /// <summary>
        /// Custom property, který se nenačítá z intune, pouze HW info detekce zařízení
        /// </summary>
        public HwInformationModel? HardwareInformation { get; set; }

        /// <summary>
        /// Software ve formátu jméno - verze
        /// </summary>
        public string OS => $"{OperatingSystem} {OsVersion}".Trim();

        /// <summary>
        /// MAC adresa ve formátu xx:xx:xx:xx:xx
        /// </summary>
        public string MacAddresses
        {
            get
            {
                // Ethernet goes first, so the joined text lists Ethernet before Wi-Fi. Null or
                // empty entries are dropped below.
                var pageMac = new List<string> { EthernetMacAddress!, WiFiMacAddress! };
                // For example, Ethernet "001a2b3c4d5e" with no Wi-Fi gives "00:1A:2B:3C:4D:5E";
                // with both missing the result is an empty string.
                return string.Join("; ", pageMac.Where(x => string.IsNullOrEmpty(x) is false).Select(x => FormatMAC(x)));
            }
        }

        /// <summary>
        /// Zpodporovávané ClassIds pro Wap devices
        /// </summary>
        public static readonly Dictionary<tblClass.ClassCode, ManagedDeviceType> ClassMap = new()
        {
            { tblClass.ClassCode.Android, ManagedDeviceType.MobilePhone },
            { tblClass.ClassCode.HardwareAndroid, ManagedDeviceType.MobilePhone },
            { tblClass.ClassCode.Computers, ManagedDeviceType.Computer },
            { tblClass.ClassCode.HardwareGlass, ManagedDeviceType.Computer },
        };


        /// <summary>
        /// Vrací typ zařízení
        /// </summary>
        /// <remarks>
        /// Nejde o klíč, protože nechceme aby se rozrostla cardinalita zbytečně tabulek
        /// </remarks>
        public ManagedDeviceType DeviceType => OperatingSystem?.ToLower() is "ios" or "android" ? ManagedDeviceType.MobilePhone : ManagedDeviceType.Computer;

        /// <summary>
        /// Maps, per device type, a property of this class to a Mimerex kind code and its loading
        /// behaviour. Property names are plain strings rather than nameof, so renaming a property
        /// does not update them here. For Client, SerialNumber appears twice to feed both
        /// SerialNo and BIOS_SN. Mobile writes DeviceName into HostName instead of Name. The factor 1/2^30 turns bytes into GiB: 17179869184 bytes gives 16.
        /// </summary>
        public static readonly Dictionary<ManagedDeviceType, List<ScannerPropertyModel>> PropertyMap = new()
        {
            {
                ManagedDeviceType.Computer, new List<ScannerPropertyModel> {
                    new ScannerPropertyModel("Id", API.AM.Model.Kind.KindCode.IntuneDeviceId, ScannerPropertyModel.Behavior.IsLocking | ScannerPropertyModel.Behavior.TrimValue | ScannerPropertyModel.Behavior.AlwaysUpdate),
                    new ScannerPropertyModel("DeviceName", API.AM.Model.Kind.KindCode.Name, ScannerPropertyModel.Behavior.AlwaysUpdate),
                    new ScannerPropertyModel("LastSyncDateTime", API.AM.Model.Kind.KindCode.IntuneLastCheckIn, ScannerPropertyModel.Behavior.AlwaysUpdate),
                    new ScannerPropertyModel("OS", API.AM.Model.Kind.KindCode.OperatingSystem),
                    new ScannerPropertyModel("UserPrincipalName", API.AM.Model.Kind.KindCode.UserUpn, ScannerPropertyModel.Behavior.AlwaysUpdate),
                    new ScannerPropertyModel("Model", API.AM.Model.Kind.KindCode.Model),
                    new ScannerPropertyModel("Manufacturer", API.AM.Model.Kind.KindCode.Manufacturer),
                    new ScannerPropertyModel("SerialNumber", API.AM.Model.Kind.KindCode.SerialNo, ScannerPropertyModel.Behavior.AlwaysUpdate),
                    new ScannerPropertyModel("SerialNumber", API.AM.Model.Kind.KindCode.BIOS_SN),
                    new ScannerPropertyModel("MacAddresses", API.AM.Model.Kind.KindCode.MACAddresses),
                    new ScannerPropertyModel("TotalStorageSpaceInBytes", API.AM.Model.Kind.KindCode.TotalStorageSpaceInGB, 1d/(1<<30)),
                    new ScannerPropertyModel("PhysicalMemoryInBytes", API.AM.Model.Kind.KindCode.RAMCapacityInGB, 1d/(1<<30)),
                }
            },
            {
                ManagedDeviceType.MobilePhone, new List<ScannerPropertyModel> {
                     new ScannerPropertyModel("Id", API.AM.Model.Kind.KindCode.IntuneDeviceId, ScannerPropertyModel.Behavior.IsLocking | ScannerPropertyModel.Behavior.TrimValue | ScannerPropertyModel.Behavior.AlwaysUpdate),
                     new ScannerPropertyModel("Imei", API.AM.Model.Kind.KindCode.IMEI, ScannerPropertyModel.Behavior.TrimValue),
                     new ScannerPropertyModel("DeviceName", API.AM.Model.Kind.KindCode.HostName),
                     new ScannerPropertyModel("LastSyncDateTime", API.AM.Model.Kind.KindCode.IntuneLastCheckIn, ScannerPropertyModel.Behavior.AlwaysUpdate),
                     new ScannerPropertyModel("OS", API.AM.Model.Kind.KindCode.OperatingSystem),
                     new ScannerPropertyModel("UserPrincipalName", API.AM.Model.Kind.KindCode.UserUpn, ScannerPropertyModel.Behavior.AlwaysUpdate),
                     new ScannerPropertyModel("Model", API.AM.Model.Kind.KindCode.Model),
                     new ScannerPropertyModel("Manufacturer", API.AM.Model.Kind.KindCode.Manufacturer),
                     new ScannerPropertyModel("SerialNumber", API.AM.Model.Kind.KindCode.SerialNo),
                     new ScannerPropertyModel("MacAddresses", API.AM.Model.Kind.KindCode.MACAddresses),
                     new ScannerPropertyModel("TotalStorageSpaceInBytes", API.AM.Model.Kind.KindCode.TotalStorageSpaceInGB, 1d/(1<<30)),
                     new ScannerPropertyModel("PhysicalMemoryInBytes", API.AM.Model.Kind.KindCode.RAMCapacityInGB, 1d/(1<<30)),
                }
            },
        };


        // Naformátuje MAC (např. xx:xx:xx:xx:xx:xx)
        private static string FormatMAC(string mac)
        {
            // Null input gives an empty string.
            if (mac == null)
            {
                return string.Empty;
            }

            // Only the bare 12-character form is reformatted. Anything else, such as an already
            // separated 17-character address, passes through unchanged and keeps its case.
            if (mac.Length != 12)
            {
                return mac;
            }
            else
            {
                // Pairs are joined by colons and uppercased: "001a2b3c4d5e" becomes
                // "00:1A:2B:3C:4D:5E".
                return $"{mac.Substring(0, 2)}:{mac.Substring(2, 2)}:{mac.Substring(4, 2)}:{mac.Substring(6, 2)}:{mac.Substring(8, 2)}:{mac.Substring(10, 2)}".ToUpper();
            }
        }

        /// <summary>
        /// Indikuje, že zařízení bylo zaznamenáno jako změněné ze strany Intune
        /// </summary>
        /// <remarks>
        /// Pokud ne, nemá se do databáze zapisovat změněné
        /// </remarks>
        public bool WasChangedInIntune
        {
            // Only the sync time and the UPN are compared. A change in any other field alone does
            // not mark the device as changed.
            get
            {
                // Datum poslední synchronizace v Intune vs má
                if (LastSyncDateTime != AmLastSyncDateTime)
                {
                    // Any difference counts, including a value present on one side and null on the
                    // other.
                    return true;
                }

                // Upn
                string upn = UserPrincipalName ?? "";
                // Null and empty are normalised to "", so a missing UPN on one side and an empty
                // one on the other is no change. The comparison is ordinal and case-sensitive.
                string amUpn = AmUserPrincipalName ?? "";
                if (upn != amUpn)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Indikuje, že je zařízení stejné jako jiné
        /// </summary>
        public bool Equals(ManagedDeviceModel? other)
        {
            // Identity rests on the Intune Id alone, so two devices that both have a null Id
            // compare equal.
            return other != null && Id == other.Id;
        }

        /// <summary>
        /// Kept consistent with Equals: a null Id hashes to 0, and equal Ids give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
    }
}
