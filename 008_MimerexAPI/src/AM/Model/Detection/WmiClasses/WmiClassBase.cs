using System;
using System.Collections.Generic;
using System.Xml;
using Mimerex.API.AM.Repository.Interfaces;
using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    /// <summary>
    /// Stores one scanned WMI object, dispatched by class name (compared in lowercase); classes not
    /// in the map are handled by GenericWmiClass. A scanned object comes either as an XML node
    /// (XML scans) or as a dictionary of its properties (JSON scans).
    /// </summary>
    internal abstract class WmiClassBase
    {
        private static readonly Dictionary<string, Type> specialWmiClassMap = new Dictionary<string, Type>()
        {
            { "landesk_computersystem", typeof(IgnoredWmiClass) },
            { "wmimonitorid", typeof(WmiMonitorId) },
            { "wmimonitorbasicdisplayparams", typeof(WmiMonitorBasicDisplayParams) },

            { "win32_tpm", typeof(Win32Tpm) },
            { "win32_ntlogevent", typeof(Win32NtLogEvent) },
        };

        private static readonly Dictionary<string, string> propertyValueTranslationMap = new Dictionary<string, string>()
        {
            { "true", "1" },
            { "ano", "1" },
            { "yes", "1" },
            { "false", "0" },
            { "ne", "0" },
            { "no", "0" },
        };

        public abstract long Store(string wmiClassName, object dataObject, int detectId, IDetectionRepository detectionRepository, ILogger logger);

        public static long StoreClassToDb(string className, int detectId, object dataObject, IDetectionRepository detectionRepository, ILogger logger)
        {
            if (specialWmiClassMap.TryGetValue(className.ToLower(), out Type type))
            {
                // Every mapped type needs a public parameterless constructor.
                object obj = Activator.CreateInstance(type) ?? throw new NullReferenceException("Can't create instance of: " + type.Name);
                return ((WmiClassBase)obj).Store(className, dataObject, detectId, detectionRepository, logger);
            }

            return new GenericWmiClass().Store(className, dataObject, detectId, detectionRepository, logger);
        }

        /// <summary>
        /// The property's value, or null when it is absent. Values true, ano and yes map to "1",
        /// and false, ne and no map to "0" (case-sensitive). XML property names are looked up in
        /// lowercase; dictionary keys as the dictionary compares them.
        /// </summary>
        public static string GetPropertyValue(object dataObject, string propName)
        {
            if (propName == null) { throw new ArgumentNullException(nameof(propName)); }

            string value;
            switch (dataObject)
            {
                case XmlNode objectNode:
                    XmlNode node = objectNode.SelectSingleNode("property[@name='" + propName.ToLower() + "']");
                    if (node == null)
                        return null;
                    value = node.InnerText;
                    break;
                case IDictionary<string, object> dictionary:
                    if (!dictionary.TryGetValue(propName, out object item) || item == null)
                        return null;
                    value = item.ToString();
                    break;
                default:
                    throw new ArgumentException("Unsupported WMI object: " + dataObject?.GetType().Name, nameof(dataObject));
            }

            return propertyValueTranslationMap.TryGetValue(value, out string translated) ? translated : value;
        }
    }
}
