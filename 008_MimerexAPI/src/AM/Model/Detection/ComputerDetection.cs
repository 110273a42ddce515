/*
 * Links a detection id to a node id and its detection kind.
 */
namespace Mimerex.API.AM.Model.Detection
{
    public class ComputerDetection
    {
        public int DetectionId { get; set; }
        public int NodeId { get; set; }
        public int DetectionKindId { get; set; }     // see: tblDetectKind
    }
}
