/*
 * Fills one WbemObject from an XML object node by reflecting over every public property of
 * WbemObject and copying the matching XML property value, then saves it and returns the new id.
 * Serial numbers of physical media, and of disk and CD-ROM drives via PNPDeviceID, are decoded by
 * SerialNumberFromPnpDeviceId, and the decoded form is used only when it is non-empty.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
  internal class GenericWmiClass : WmiClassBase
  {
    public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger)
    {
      WbemObject dataEntity = new WbemObject(detectionRepository, logger);

      dataEntity.lintDetectId = detectId;
      dataEntity.bolVirtualObject = false;

      foreach (var prop in dataEntity.GetType().GetProperties())
      {
        string propName = prop.Name;

        string xmlName;
        // Properties listed in columnExceptionMap are read under the XML name without the Prop_
        // prefix, e.g. Prop_Size is read from size.
        if (columnExceptionMap.ContainsKey(propName))
        {
          xmlName = columnExceptionMap[propName];
        }
        else
        {
          xmlName = propName;
        }

        string value = GetPropertyValue(objectNode, xmlName);
        // Missing and empty values both leave the property unset.
        if (!string.IsNullOrEmpty(value))
        {
          string newValue = value;

          if (propName.ToLower() == "serialnumber" && wmiClassName.ToLower().EndsWith("physicalmedia"))
          {
            string serialNumber = SerialNumberFromPnpDeviceId(value, true);
            if (serialNumber.Any()) { newValue = serialNumber; }
          }

          dataEntity.SetValue(propName, newValue);

          // All physical drives have serial number in PNPDeviceID too
          if (propName.ToLower() == "pnpdeviceid")
          {
            if (wmiClassName.ToLower().EndsWith("diskdrive") || wmiClassName.ToLower().EndsWith("cdromdrive"))
            {
              string serialNumber = SerialNumberFromPnpDeviceId(value, false);
              if (serialNumber.Any()) { dataEntity.SerialNumber = serialNumber; }
            }
          }
        }
      }

      return dataEntity.SaveGetId();
    }

    /// <summary>
    /// Returns an empty string for anything it cannot decode. With onlySn the whole value must be
    /// 40 characters; otherwise the text after the last backslash (or the whole value if there is
    /// none) must be 40 characters and contain no ampersand.
    /// </summary>
    private static string SerialNumberFromPnpDeviceId(string value, bool onlySn)
    {
      string s;

      if (onlySn)
      {
        if (value.Length != 40) { return ""; }
        s = value;
      }
      else
      {
        s = value.Substring(value.LastIndexOf('\\') + 1);
        if (s.Length != 40 || s.Contains('&')) { return ""; }
      }

      // Check Samsung SSD format
      Regex rx = new Regex(@"(([0-9A-F]{4})[_]){7}[0-9A-F]{4}[.]");
      if (rx.IsMatch(s))
      {
        return s.Substring(0, 14).Replace("_", "");
      }

      // _0 becomes hex 20, a space, so the length stays 40 and the 20 hex pairs still line up.
      s = s.Replace("_0", "20");

      string s1 = "";
      for (int i = 0; i < 40; i+=2)
      {
        if (!short.TryParse(s.Substring(i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out short b)) { return ""; }
        char c = (char)b;
        s1 += c;
      }

      string sn = "";
      // Swaps each adjacent pair of decoded characters, e.g. hex 3231 decodes to 21 and comes out
      // as 12, then trims surrounding whitespace.
      for (int i = 0; i < 20; i+=2)
      {
        sn += s1[i + 1];
        sn += s1[i];
      }

      return sn.Trim();
    }

    private readonly Dictionary<string, string> columnExceptionMap = new Dictionary<string, string>() {
      { "Prop_Domain", "Domain" },
      { "Prop_Name", "Name" },
      { "Prop_Product", "Product" },
      { "Prop_Size", "Size" },
    };
  }
}
