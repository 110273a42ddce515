using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    class Win32NtLogEvent : WmiClassBase
    {
        /// <summary>
        /// eventidentifier must be numeric, or Convert.ToUInt32 throws; a missing value becomes 0.
        /// An unparsable date is stored as null.
        /// </summary>
        public override long Store(string wmiClassName, object dataObject, int detectId, IDetectionRepository detectionRepository, ILogger logger)
        {
            DetectEventLog detectEventLog = new()
            {
                DetectId = detectId,
                EventDate = WbemObject.WmiDateToDateTime(GetPropertyValue(dataObject, "timegenerated")),
                EventID = unchecked((int)Convert.ToUInt32(GetPropertyValue(dataObject, "eventidentifier"))),
                Message = GetPropertyValue(dataObject, "message"),
            };

            return detectionRepository.StoreDetectEventLog(detectEventLog);
        }
    }
}
