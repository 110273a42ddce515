/*
 * Carries the result of loading a detection: its id, its optional node and kind, and a load
 * status.
 */
namespace Mimerex.API.AM.Model.Detection
{
    public class DetectionInfo
    {
        public int DetectId { get; set; }
        public int? ComputerNodeId { get; set; }
        public Detection.Kind? DetectionKind { get; set; }
        public LoadDetectionStatus Status { get; set; }

        /// <summary>
        /// Both constructors leave DetectId at 0 and the nullable fields null.
        /// </summary>
        public DetectionInfo()
        {
            DetectId = 0;
            Status = LoadDetectionStatus.Unknown;
        }

        public DetectionInfo(LoadDetectionStatus status)
        {
            DetectId = 0;
            Status = status;
        }
    }
}
