/*
 * Stores any WMI class without its own handler as one WbemObject, trying each public property of
 * WbemObject as a WMI property name. Four columns named with a Prop_ prefix are looked up under
 * their plain WMI names, and computer system names prefer the DNS host name. Serial numbers of
 * physical media and of disk and CD drives are decoded from 40-character hex forms by
 * SerialNumberFromPnpDeviceId. Empty values are skipped, and the object is saved once at the end
 * and its id returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    class GenericWmiClass : WmiClassBase
    {
        /// <summary>
        /// Columns whose WMI property has a different name; for example, Prop_Size is read from the
        /// WMI property Size, and every other column is read under its own name.
        /// </summary>
        private readonly Dictionary<string, string> columnExceptionMap = new Dictionary<string, string>
        {
            {"Prop_Domain", "Domain"},
            {"Prop_Name", "Name"},
            {"Prop_Product", "Product"},
            {"Prop_Size", "Size"},
        };

        public override long Store(string wmiClassName, object dataObject, int detectId, IDetectionRepository detectionRepository, ILogger logger)
        {
            var wo = new WbemObject(detectionRepository, logger)
            {
                lintDetectId = detectId,
                bolVirtualObject = false
            };

            foreach (PropertyInfo prop in wo.GetType().GetProperties())
            {
                string propName = prop.Name;
                string columnName = columnExceptionMap.ContainsKey(propName) ? columnExceptionMap[propName] : propName;
                string value;
                // computername using DnsHostName instead Name
                if (wmiClassName.Equals("win32_computersystem", System.StringComparison.CurrentCultureIgnoreCase)
                    && (columnName == "Name" || columnName == "Caption"))
                {
                    value = GetPropertyValue(dataObject, "dnshostname");
                    if (string.IsNullOrEmpty(value))
                    {
                        value = GetPropertyValue(dataObject, "name");
                    }
                }
                else
                {
                    value = GetPropertyValue(dataObject, columnName);
                }
                // Null or empty values are skipped, so those columns keep their initial values.
                if (!string.IsNullOrEmpty(value))
                {
                    // A media serial is replaced by its decoded form only when decoding succeeds;
                    // otherwise the raw text is kept.
                    if (propName.Equals("serialnumber", System.StringComparison.CurrentCultureIgnoreCase) && wmiClassName.ToLower().EndsWith("physicalmedia"))
                    {
                        string sn = SerialNumberFromPnpDeviceId(value, true);
                        if (!string.IsNullOrEmpty(sn))
                        {
                            value = sn;
                        }
                    }
                    wo.SetValue(propName, value);
                    // For disk and CD drives, after the device id itself is stored, a serial
                    // decoded from the id's last segment is written to SerialNumber.
                    if (propName.Equals("pnpdeviceid", System.StringComparison.CurrentCultureIgnoreCase)
                        && (wmiClassName.ToLower().EndsWith("diskdrive") || wmiClassName.ToLower().EndsWith("cdromdrive")))
                    {
                        string sn = SerialNumberFromPnpDeviceId(value, false);
                        if (!string.IsNullOrEmpty(sn))
                        {
                            wo.SerialNumber = sn;
                        }
                    }
                }
            }

            return wo.SaveGetId();
        }

        /// <summary>
        /// With onlySn the whole value must be 40 characters; otherwise the text after the last
        /// backslash must be 40 characters and contain no &amp;. An empty string means no serial
        /// could be made.
        /// </summary>
        static private string SerialNumberFromPnpDeviceId(string value, bool onlySn)
        {
            string serialNumber;
            if (onlySn)
            {
                if (value.Length != 40)
                {
                    return "";
                }

                serialNumber = value;
            }
            else
            {
                serialNumber = value[(value.LastIndexOf('\\') + 1)..];
                // 32-char or less length serial number usually named sequentially (or randomly)
                // https://learn.microsoft.com/en-us/windows-hardware/drivers/install/identifiers-for-devices
                if (serialNumber.Length != 40 || serialNumber.Contains('&'))
                {
                    return "";
                }
            }

            // keep only short numbers (e.g.: 0026_B738_333A_59EB.)
            Regex regex = new(@"(([0-9A-F]{4})[_]){7}[0-9A-F]{4}[.]");
            // A match spans all 40 characters; only the first 14 are kept and the underscores
            // dropped, so 0026_B738_333A_59EB... gives 0026B738333A.
            if (regex.IsMatch(serialNumber))
            {
                return serialNumber[..14].Replace("_", "");
            }

            // shorten by replacing "_0" with "20" for ASCII decoding
            serialNumber = serialNumber.Replace("_0", "20");

            // convert from hex
            string uniString = "";
            // Each pair of hex digits becomes one character, 40 digits giving 20 characters.
            // A pair that is not hex means the value is not an encoded serial, so "" is returned.
            for (int i = 0; i < 40; i += 2)
            {
                if (!short.TryParse(serialNumber.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out short b))
                {
                    return "";
                }
                // Each pair is a value from 0 to 255 cast straight to a char; the _0 replacement
                // keeps the length at 40, so the loop still reads exactly 20 pairs.
                uniString += (char)b;
            }

            // rearrange the SN so that the order is right to make a real SN out of it
            string s = "";
            // Characters arrive in swapped pairs, so each pair is reversed: hex 3534 decodes to 54
            // and is returned as 45.
            for (int i = 0; i < 20; i += 2)
            {
                s += uniString[i + 1];
                s += uniString[i];
            }

            // s is what the device actuallty shows as SN, trimmed of white space
            return s.Trim();
        }
    }
}
