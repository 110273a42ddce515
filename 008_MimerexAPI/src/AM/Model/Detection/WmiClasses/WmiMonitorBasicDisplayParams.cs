/*
 * Stores a monitor's basic display parameters as one WbemObject tagged with the WMI class name,
 * copying four mapped properties cut to 128 characters; the WMI instance name goes into the
 * PNPDeviceID column.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    class WmiMonitorBasicDisplayParams : WmiClassBase
    {
        /// <summary>
        /// Lowercase WMI names on the left, WbemObject columns on the right; null values are
        /// skipped.
        /// </summary>
        private readonly Dictionary<string, string> propertyMap = new()
        {
            {"active", "Active"},
            {"instancename", "PNPDeviceID"},
            {"maxhorizontalimagesize", "MaxHorizontalImageSize"},
            {"maxverticalimagesize", "MaxVerticalImageSize"}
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

            return wo.SaveGetId();
        }
    }
}
