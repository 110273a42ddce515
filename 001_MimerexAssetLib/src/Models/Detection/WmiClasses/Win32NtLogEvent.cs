/*
 * Stores a Win32_NTLogEvent object as an event-log row rather than a WbemObject, taking its
 * generation time, event identifier and message, and returns the repository's id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Xml;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection.WmiClasses
{
  internal class Win32NtLogEvent : WmiClassBase
  {
    public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger)
    {
      var t = new DetectEventLog
      {
        DetectId = detectId,
        EventDate = WbemObject.WmiDateToDateTime(GetPropertyValue(objectNode, "timegenerated")),
        EventID = unchecked((int)Convert.ToUInt32(GetPropertyValue(objectNode, "eventidentifier"))),
        Message = GetPropertyValue(objectNode, "message"),
      };

      return detectionRepository.StoreDetectEventLog(t);
    }
  }
}
