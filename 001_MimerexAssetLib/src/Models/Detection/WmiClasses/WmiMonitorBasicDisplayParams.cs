/*
 * Stores a WmiMonitorBasicDisplayParams object as a WbemObject tagged with its class name, copying
 * only the four XML properties in propertyMap into their mapped columns, and returns the saved id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
  internal class WmiMonitorBasicDisplayParams : WmiClassBase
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
        // Only a missing node is skipped; an empty value is still stored.
        if (value != null)
          dataEntity.SetValue(propertyMap[propXMLProp], value);
      }

      return dataEntity.SaveGetId();
    }

    /// <summary>
    /// instancename goes into PNPDeviceID, the same column WmiMonitorId fills from instancename.
    /// </summary>
    private readonly Dictionary<string, string> propertyMap = new Dictionary<string, string>()
    {
      { "active", "Active" },
      { "instancename", "PNPDeviceID" },
      { "maxhorizontalimagesize", "MaxHorizontalImageSize" },
      { "maxverticalimagesize", "MaxVerticalImageSize" },
    };
  }
}
