/*
 * Saves a TPM object as a WbemObject tagged with its WMI class name. Only the properties listed in
 * propertyMap are copied, and each value is cut to at most 128 characters before SaveGetId returns
 * the stored id.
 */
using System.Collections.Generic;
using System.Xml;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Detection;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    /// <summary>
    ///     Management API for TPM.
    /// </summary>
    class Win32Tpm : WmiClassBase
    {
        /// <summary>
        /// Keys are the lowercase property names in the XML, and values are the WbemObject property
        /// names they are written to.
        /// </summary>
        private readonly Dictionary<string, string> propertyMap = new Dictionary<string, string>
        {
            { "isactivated_initialvalue", "IsActivated" },
            { "isenabled_initialvalue", "IsEnabled" },
            { "isowned_initialvalue", "IsOwned" },
            { "manufactureridtxt", "Manufacturer" },
            { "manufacturerversion", "ManufacturerVersion" },
            { "manufacturerversionfull20", "ManufacturerVersionFull20" },
            { "manufacturerversioninfo", "ManufacturerVersionInfo" },
            { "physicalpresenceversioninfo", "PhysicalPresenceVersionInfo" },
            { "specversion", "SpecVersion" },
        };

        public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository)
        {
            var wbemObject = new WbemObject(detectionRepository)
            {
                lintDetectId = detectId,
                bolVirtualObject = false,
                __CLASS = wmiClassName,
            };

            foreach (string wmiPropertyName in propertyMap.Keys)
            {
                string value = GetPropertyValue(objectNode, wmiPropertyName);
                // Null means the property node is absent. Empty strings are still stored here,
                // unlike in the generic handler.
                if (value != null)
                {
                    // A 200-character value keeps only its first 128 characters.
                    if (value.Length > 128)
                    {
                        value = value.Substring(0, 128);
                    }
                    wbemObject.SetValue(propertyMap[wmiPropertyName], value);
                }
            }

            return wbemObject.SaveGetId();
        }
    }
}
