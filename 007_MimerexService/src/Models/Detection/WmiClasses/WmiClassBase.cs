/*
 * StoreClassToDb sends each object to a handler chosen by its lowercased class name, falling back
 * to GenericWmiClass for classes not in the map. It creates a new handler instance on every call
 * and returns that handler's Store result. GetPropertyValue is the shared reader used by all
 * handlers: it returns null when the property is absent and turns yes/no-style words into "1" or
 * "0".
 */
using Mimerex.Service.Repository;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    abstract class WmiClassBase
    {
        private static readonly Dictionary<string, Type> specialWmiClassMap = new Dictionary<string, Type>
        {
            {"landesk_computersystem", typeof(IgnoredWmiClass)},
            { "wmimonitorid", typeof(WmiMonitorId) },
            { "wmimonitorbasicdisplayparams", typeof(WmiMonitorBasicDisplayParams) },
            {"win32_tpm", typeof(Win32Tpm)},
            { "win32_ntlogevent", typeof(Win32NtLogEvent) }
        };

        /// <summary>
        /// The lookup uses the raw inner text with the default case-sensitive comparer. So "yes"
        /// becomes "1", while "Yes" or "TRUE" pass through unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> propertyValueTranslationMap = new Dictionary<string, string>
        {
            {"true", "1"},
            {"ano", "1"},
            {"yes", "1"},
            {"false", "0"},
            {"ne", "0"},
            {"no", "0"}
        };

        public static long StoreClassToDb(string className, int detectId, XmlNode objectNode, IDetectionRepository detectionRepository)
        {
            if (specialWmiClassMap.ContainsKey(className.ToLower()))
            {
                var classType = specialWmiClassMap[className.ToLower()];
                // Each mapped type needs a public parameterless constructor for Activator to
                // create it.
                var instance = Activator.CreateInstance(classType);
                if (instance == null)
                {
                    throw new NullReferenceException("Can't create instance of: " + classType.Name);
                }
                return ((WmiClassBase)instance).Store(className, objectNode, detectId, detectionRepository);
            }
            else
            {
                return new GenericWmiClass().Store(className, objectNode, detectId, detectionRepository);
            }
        }

        public static string GetPropertyValue(XmlNode objectNode, string propName)
        {
            if (propName == null)
            {
                throw new ArgumentNullException(nameof(propName));
            }
            // Finds a direct child element named property whose name attribute equals the
            // lowercased name. Uppercase name attributes in the XML never match.
            var propertyNode = objectNode.SelectSingleNode("property[@name='" + propName.ToLower() + "']");
            if (propertyNode == null)
            {
                return null;
            }
            var value = propertyNode.InnerText;
            if (propertyValueTranslationMap.ContainsKey(value))
            {
                return propertyValueTranslationMap[value];
            }
            return value;
        }

        abstract public long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository);
    }
}
