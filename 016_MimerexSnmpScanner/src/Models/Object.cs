using Mimerex.Snmp.Scanner.Models.Options;

namespace Mimerex.Snmp.Scanner.Models
{
    /// <summary>
    /// Class representing mimerexAsset object.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// Id of object in database.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Name of object in database.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Path of object in database as ids.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Full name of object in database as path of textual names.
        /// </summary>
        public string? FullName { get; set; }

        /// <summary>
        /// Kind id.
        /// </summary>
        public int? KindId { get; set; }

        /// <summary>
        /// Kind name.
        /// </summary>
        public string? KindName { get; set; }

        /// <summary>
        /// Value if is object hidden.
        /// </summary>
        public bool? Hidden { get; set; }

        /// <summary>
        /// Library id.
        /// </summary>
        public int? ParentObjectId { get; set; }

        /// <summary>
        /// Value if object is template.
        /// </summary>
        public bool IsTemplate { get; set; }

        /// <summary>
        /// List of reloaded properties.
        /// </summary>
        public IEnumerable<ObjectProperty>? Properties { get; set; }

        /// <summary>
        /// Check if object is managed by the snmp scanner.
        /// </summary>
        public bool IsManagedBySnmpScanner
        {
            // Objects with no property list, or with no snmpScan property, count as managed.
            // Otherwise the object is managed only when the snmpScan value's text equals what
            // GetSnmpScanYesPropertyValue returns.
            get
            {
                if (Properties == null)
                    return true;

                if (!Properties.Any(p => p.KindCode == Kind.KindCode.SnmpScan)) // if snmpScan property doesn't exist
                    return true;

                // The value is compared as text, so any value whose text differs from the yes
                // value, including null, opts the object out.
                var snmpScanProp = Properties.FirstOrDefault(p => p.KindCode == Kind.KindCode.SnmpScan);

                if (snmpScanProp?.Value?.ToString() == SnmpDevices.UnknownDevice.GetSnmpScanYesPropertyValue()) // if value of snmpScan property is true
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Check if object have getter snmp scan property.
        /// </summary>
        public bool HaveSnmpScanProp
        {
            // Unlike IsManagedBySnmpScanner, a null property list gives false here.
            get
            {
                if (Properties == null)
                    return false;

                if (!Properties.Any(p => p.KindCode == Kind.KindCode.SnmpScan)) // if snmpScan property doesn't exist
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Check if object by all properties from jsonSettingsFile have mac address prop.
        /// </summary>
        public bool HaveMacAddressesProp
        {
            // Only the presence of the MACAddresses property is checked, not its value. A null
            // property list gives false.
            get
            {
                if (Properties == null)
                    return false;

                if (!Properties.Any(p => p.KindCode == Kind.KindCode.MACAddresses)) // if mac addresses property doesn't exist
                    return false;

                return true;
            }
        }
    }
}
