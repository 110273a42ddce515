/*
 * Saves one WMI object node as a WbemObject row and returns the id that SaveGetId gives back. It
 * walks the public properties of WbemObject and reads the XML property of the same name for each,
 * with a few names swapped through columnExceptionMap. Missing or empty values leave the property
 * untouched. For physical media serial numbers, and for disk and CD-ROM PNP device ids, it also
 * tries to decode a hex-encoded, byte-swapped 40-character serial into readable text.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    class GenericWmiClass : WmiClassBase
    {
        /// <summary>
        /// The key is the WbemObject property name and the value is the name looked up in the XML,
        /// so the Prop_Domain column is filled from the Domain property.
        /// </summary>
        private readonly Dictionary<string, string> columnExceptionMap = new Dictionary<string, string>()
        {
            {"Prop_Domain", "Domain"},
            {"Prop_Name", "Name"},
            {"Prop_Product", "Product"},
            {"Prop_Size", "Size"}
        };

        public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository)
        {
            WbemObject wbemObject = new WbemObject(detectionRepository);
            wbemObject.lintDetectId = detectId;
            wbemObject.bolVirtualObject = false;


            // Reflection also visits properties with no XML counterpart. Those find no node and
            // are skipped by the empty check below.
            foreach (PropertyInfo property in wbemObject.GetType().GetProperties())
            {
                string dbColumnName = property.Name;
                string wbemPropertyName;
                if (columnExceptionMap.ContainsKey(dbColumnName))
                    wbemPropertyName = columnExceptionMap[dbColumnName];
                else
                    wbemPropertyName = dbColumnName;

                string value = GetPropertyValue(objectNode, wbemPropertyName);
                if (!String.IsNullOrEmpty(value))
                {
                    var propertyValue = value;

                    // For classes ending in physicalmedia the SerialNumber value itself may be the
                    // 40-character encoded form. If decoding yields an empty string, the raw value
                    // is stored.
                    if (dbColumnName.ToLower() == "serialnumber" && wmiClassName.ToLower().EndsWith("physicalmedia"))
                    {
                        string serialNumberFromPnp = SerialNumberFromPnpDeviceId(propertyValue, true);
                        // Any() on a string is true when it has at least one character, so an
                        // empty result from the decoder keeps the current value.
                        if (serialNumberFromPnp.Any() == true)
                        {
                            propertyValue = serialNumberFromPnp;
                        }
                    }

                    
                    wbemObject.SetValue(dbColumnName, propertyValue);

                    // For disk and CD-ROM drives the serial is decoded from the last segment of
                    // the PNP device id and written to SerialNumber. The PnpDeviceId column still
                    // keeps the full id.
                    if (dbColumnName.ToLower() == "pnpdeviceid" && (wmiClassName.ToLower().EndsWith("diskdrive") || wmiClassName.ToLower().EndsWith("cdromdrive")))
                    {
                        string serialNumberFromPnp = SerialNumberFromPnpDeviceId(propertyValue, false);
                        if (serialNumberFromPnp.Any() == true)
                        {
                            wbemObject.SerialNumber = serialNumberFromPnp;
                        }
                    }

                }
            }

            return wbemObject.SaveGetId();
        }

        /// <summary>
        /// When onlySn is true, the whole value must be exactly 40 characters. When it is false,
        /// only the text after the last backslash is used, and it must be 40 characters with no
        /// '&amp;'. Any other input returns an empty string.
        /// </summary>
        private static string SerialNumberFromPnpDeviceId(string value, bool onlySn)
        {
            string sourceSN;
            if (onlySn)
            {
                if (value.Length != 40)
                {
                    return "";
                }
                else
                {
                    sourceSN = value;
                }
            }
            else
            {
                sourceSN = value.Substring(value.LastIndexOf('\\') + 1);
                if (sourceSN.Length != 40 || sourceSN.Contains('&'))
                {
                    return "";
                }
            }

            // Matches text already in grouped form: seven four-hex-digit groups each followed by
            // an underscore, then four hex digits and a dot. The first 14 characters lose their
            // underscores, so "ABCD_EF01_2345_..." becomes "ABCDEF012345".
            Regex re = new Regex(@"(([0-9A-F]{4})[_]){7}[0-9A-F]{4}[.]");
            if (re.IsMatch(sourceSN)) // converted already
            {
                return sourceSN.Substring(0,14).Replace("_", "");
            }

            // Each "_0" becomes "20", which the loop below decodes as a space character (0x20).
            sourceSN = sourceSN.Replace("_0", "20");
            var hexSN = "";
            // The 40 hex digits give 20 characters; for example "4241" becomes "BA".
            for (int i = 0; i < 40; i = i + 2)
            {
                // Each pair of hex digits becomes one character; a non-hex pair means the value
                // is not an encoded serial, so an empty string is returned.
                if (!UInt32.TryParse(sourceSN.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out UInt32 hex_to_num))
                {
                    return "";
                }
                hexSN = hexSN + Convert.ToChar(hex_to_num).ToString();
            }

            var converted = "";
            // Swaps each adjacent pair of characters, so "BADC" becomes "ABCD". Trim then drops
            // the spaces that came from padding.
            for (int i = 0; i < 20; i = i + 2)
            {
                converted = converted + hexSN[i + 1].ToString();
                converted = converted + hexSN[i].ToString();
            }

            return converted.Trim();
        }
    }
}
