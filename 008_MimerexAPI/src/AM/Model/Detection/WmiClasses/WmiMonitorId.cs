/*
 * Stores a monitor's identity as one WbemObject tagged with the WMI class name, mapping five WMI
 * properties into columns with values cut to 128 characters. The friendly name becomes Caption,
 * the instance name PNPDeviceID and the serial number id SerialNumber.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    class WmiMonitorId : WmiClassBase
    {
        private readonly Dictionary<string, string> propertyMap = new()
        {
            {"active", "Active"},
            {"userfriendlyname", "Caption" },
            {"manufacturername", "MonitorManufacturer"},
            {"instancename", "PNPDeviceID"},
            {"serialnumberid", "SerialNumber"},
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
                // A reported friendly name length of 0 means the name is not copied, so Caption
                // stays unset.
                if (fieldName == "userfriendlyname" && GetPropertyValue(dataObject, "userfriendlynamelength") == "0")
                {
                    continue;
                }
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

            return wo.SaveGetId();
        }
    }
}
