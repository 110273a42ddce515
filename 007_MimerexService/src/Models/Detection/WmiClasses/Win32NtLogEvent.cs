/*
 * Builds a DetectEventLog from the node's generation time, event identifier and message, then
 * stores it through the repository, which supplies the returned id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository;
using System;
using System.Xml;

namespace Mimerex.Service.Models.Detection.WmiClasses
{
    class Win32NtLogEvent : WmiClassBase
    {
        public override long Store(string wmiClassName, XmlNode objectNode, int detectId, IDetectionRepository detectionRepository)
        {
            // Missing timegenerated or eventidentifier reach the converters as null;
            // Convert.ToUInt32(null) yields 0.
            var detectEventLog = new DetectEventLog
            {
                DetectId = detectId,
                EventDate = WbemObject.WmiDateToDateTime(GetPropertyValue(objectNode, "timegenerated")),
                EventID = unchecked((int)Convert.ToUInt32(GetPropertyValue(objectNode, "eventidentifier"))),
                Message = GetPropertyValue(objectNode, "message"),
            };

            return detectionRepository.StoreDetectEventLog(detectEventLog);
        }
    }
}
