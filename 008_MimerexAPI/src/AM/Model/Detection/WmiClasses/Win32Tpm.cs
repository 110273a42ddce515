/*
 * Stores a TPM WMI object as one WbemObject tagged with the WMI class name, copying only the
 * mapped WMI properties into their columns. Values are cut to 128 characters before SetValue, and
 * properties that come back null are skipped.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    class Win32Tpm : WmiClassBase
    {
        /// <summary>
        /// Keys are the lowercase WMI property names read from the object; values are the
        /// WbemObject column names, which SetValue requires to exist or it throws.
        /// </summary>
        private readonly Dictionary<string, string> propertyMap = new()
        {
            {"isactivated_initialvalue", "IsActivated"},
            {"isenabled_initialvalue", "IsEnabled"},
            {"isowned_initialvalue", "IsOwned"},
            {"manufactureridtxt", "Manufacturer"},
            {"manufacturerversion", "ManufacturerVersion"},
            {"manufacturerversionfull20", "ManufacturerVersionFull20"},
            {"manufacturerversioninfo", "ManufacturerVersionInfo"},
            {"physicalpresenceversioninfo", "PhysicalPresenceVersionInfo"},
            {"specversion", "SpecVersion"}
        };

        public override long Store(string wmiClassName, object dataObject, int detectId, IDetectionRepository detectionRepository, ILogger logger)
        {
            var wo = new WbemObject(detectionRepository, logger)
            {
                lintDetectId = detectId,
                bolVirtualObject = false,
                __CLASS = wmiClassName
            };

            foreach (string fieldName in propertyMap.Keys)
            {
                string value = GetPropertyValue(dataObject, fieldName);
                if (value != null)
                {
                    if (value.Length > 128)
                    {
                        value = value[..128];
                    }
                    wo.SetValue(propertyMap[fieldName], value);
                }
            }

            // Saved once, after all mapped properties are set; the repository's id is returned.
            return wo.SaveGetId();
        }
    }
}
