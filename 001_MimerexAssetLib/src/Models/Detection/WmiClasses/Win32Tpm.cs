/*
 * Stores a Win32_Tpm object as a WbemObject tagged with its class name, reading only the XML
 * properties listed in propertyMap and copying each into its mapped WbemObject property, then
 * saves it and returns the id.
 */
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
  internal class Win32Tpm : WmiClassBase
  {
    public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger)
    {
      WbemObject dataEntity = new WbemObject(detectionRepository, logger);

      dataEntity.lintDetectId = detectId;
      dataEntity.bolVirtualObject = false;
      dataEntity.__CLASS = wmiClassName;

      foreach (string propXMLProp in propertyMap.Keys)
      {
        string value = GetPropertyValue(objectNode, propXMLProp);
        // Null means the property node is missing; an empty value is still stored.
        if (value != null)
        {
          // Values are cut to 128 characters, e.g. a 200-character version string keeps only its
          // first 128.
          if (value.Length > 128)
          {
            value = value.Substring(0, 128);
          }

          dataEntity.SetValue(propertyMap[propXMLProp], value);
        }
      }

      return dataEntity.SaveGetId();
    }

    /// <summary>
    /// Keys are lowercase XML property names; values are WbemObject property names.
    /// </summary>
    private readonly Dictionary<string, string> propertyMap = new Dictionary<string, string>()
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
  }
}
