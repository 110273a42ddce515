/*
 * Saves monitor identification data as a WbemObject tagged with its class name. It copies the
 * mapped properties, including the serial and manufacturer, and skips the friendly name when its
 * reported length is zero.
 */
using System.Collections.Generic;
using System.Xml;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Detection;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    class WmiMonitorId : WmiClassBase
    {
        /// <summary>
        /// The friendly name goes to Caption and the instance name goes to PNPDeviceID.
        /// </summary>
        private readonly Dictionary<string, string> propertyMap = new Dictionary<string, string>
        {
            { "active", "Active" },
            { "userfriendlyname", "Caption" },
            { "manufacturername", "MonitorManufacturer" },
            { "instancename", "PNPDeviceID" },
            { "serialnumberid", "SerialNumber" }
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
                // When the reported length is "0", Caption is left unset even if a
                // userfriendlyname node exists.
                if (wmiPropertyName == "userfriendlyname" && GetPropertyValue(objectNode, "userfriendlynamelength") == "0")
                {
                    continue;
                }
                string value = GetPropertyValue(objectNode, wmiPropertyName);
                if (value != null)
                {
                    wbemObject.SetValue(propertyMap[wmiPropertyName], value);
                }
            }

            return wbemObject.SaveGetId();
        }
    }
}
