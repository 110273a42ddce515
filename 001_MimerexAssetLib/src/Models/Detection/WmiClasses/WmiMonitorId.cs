/*
 * Stores a WmiMonitorID object as a WbemObject tagged with its class name, copying the XML
 * properties listed in propertyMap into their mapped columns, such as manufacturername into
 * MonitorManufacturer, and returns the saved id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
  internal class WmiMonitorId : WmiClassBase
  {
    public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger)
    {
      WbemObject dataEntity = new WbemObject(detectionRepository, logger);

      dataEntity.lintDetectId = detectId;
      dataEntity.bolVirtualObject = false;
      dataEntity.__CLASS = wmiClassName;

      foreach (string propXMLProp in propertyMap.Keys)
      {
        // When userfriendlynamelength is exactly 0 the name is skipped and Caption stays unset; a
        // missing length node reads as null, so the name is still read.
        if ((propXMLProp == "userfriendlyname") &&
            (GetPropertyValue(objectNode, "userfriendlynamelength") == "0"))
        {
          continue;
        }

        string value = GetPropertyValue(objectNode, propXMLProp);
        // Only missing nodes are skipped.
        if (value != null)
        {
          dataEntity.SetValue(propertyMap[propXMLProp], value);
        }
      }

      return dataEntity.SaveGetId();
    }

    private readonly Dictionary<string, string> propertyMap = new Dictionary<string, string>()
    {
      { "active", "Active" },
      { "userfriendlyname", "Caption" },
      { "manufacturername", "MonitorManufacturer" },
      { "instancename", "PNPDeviceID" },
      { "serialnumberid", "SerialNumber" },
    };
  }
}
