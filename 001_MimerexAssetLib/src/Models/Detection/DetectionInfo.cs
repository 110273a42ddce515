/*
 * Pairs a detection id with its load status, defaulting to id 0 and status Unknown.
 */
using LoadDetectionStatus = Mimerex.API.AM.Model.Detection.LoadDetectionStatus;
namespace Mimerex.Asset.Lib.Models.Detection;

public class DetectionInfo
{
	public int DetectId { get; set; }
	public LoadDetectionStatus Status { get; set; }

	/// <summary>
	/// .ctor
	/// </summary>
	public DetectionInfo()
	{
		DetectId = 0;
		Status = LoadDetectionStatus.Unknown;
	}
}
