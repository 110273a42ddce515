/*
 * Routes each WMI object of a hardware detection to a storing handler: StoreClassToDb looks up the
 * lowercased class name in specialWmiClassMap and creates a fresh handler of that type, falling
 * back to GenericWmiClass for any other class. Handlers read values through GetPropertyValue,
 * which also turns yes/no style words into 1 and 0.
 */
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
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

    /// <summary>
    /// Returns the stored row id; LoadHwData keeps only ids above 0 for relation lookup.
    /// </summary>
    public abstract long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger);

    public static long StoreClassToDb(string className, int detectId, XmlNode objectNode, IDetectionRepository detectionRepository, ILogger logger)
    {
      if (specialWmiClassMap.ContainsKey(className.ToLower()))
      {
        Type type = specialWmiClassMap[className.ToLower()];
        // Each mapped type needs a public parameterless constructor for Activator.CreateInstance.
        object obj = Activator.CreateInstance(type) ?? throw new NullReferenceException("Can't create instance of: " + type.Name);
        return ((WmiClassBase)obj).Store(className, objectNode, detectId, detectionRepository, logger);
      }

      // Not a special class so use generic handler
      var genericHandler = new GenericWmiClass();
      return genericHandler.Store(className, objectNode, detectId, detectionRepository, logger);
    }

    public static string GetPropertyValue(XmlNode objectNode, string propName)
    {
      if (propName == null) { throw new ArgumentNullException(nameof(propName)); }

      // The name is lowercased before matching, so only lowercase name attributes are found, and
      // __CLASS and __class look up the same node.
      XmlNode node = objectNode.SelectSingleNode("property[@name='" + propName.ToLower() + "']");

      if (node == null)
      {
        return null;
      }

      string value = node.InnerText;

      // Translation is an exact, case-sensitive match on the whole text: true becomes 1, but True
      // is returned unchanged.
      if (propertyValueTranslationMap.ContainsKey(value))
      {
        return propertyValueTranslationMap[value];
      }

      return value;
    }

    private static readonly Dictionary<string, string> propertyValueTranslationMap = new Dictionary<string, string>()
    {
      { "true", "1" },
      { "ano", "1" },
      { "yes", "1" },
      { "false", "0" },
      { "ne", "0" },
      { "no", "0" },
    };
  }
}
