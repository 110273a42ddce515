/*
 * Saves monitor display parameters as a WbemObject tagged with its class name. Only the four
 * mapped properties are copied before SaveGetId returns the id.
 */
using System.Collections.Generic;
using System.Xml;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Detection;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    class WmiMonitorBasicDisplayParams : WmiClassBase
    {
        /// <summary>
        /// The WMI instance name is stored in the PNPDeviceID column.
        /// </summary>
        private readonly Dictionary<string, string> propertyMap = new Dictionary<string, string>
        {
            { "active", "Active" },
            { "instancename", "PNPDeviceID" },
            { "maxhorizontalimagesize", "MaxHorizontalImageSize" },
            { "maxverticalimagesize", "MaxVerticalImageSize" }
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
                // Absent properties are skipped, but empty strings are still set. Boolean words
                // such as "true" in Active arrive as "1" through GetPropertyValue.
                if (value != null)
                {
                    wbemObject.SetValue(propertyMap[wmiPropertyName], value);
                }
            }

            return wbemObject.SaveGetId();
        }
    }
}
