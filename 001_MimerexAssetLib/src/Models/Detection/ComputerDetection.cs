/*
 * Row shape pairing a detection id with a node id and a detection kind id; all three are public
 * get/set properties, so query results can be mapped onto them by name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.Asset.Lib.Models.Detection;

/// <summary>
/// Model of v_GetBestPcEvidenceMachine view
/// </summary>
[SuppressMessage("Design", "CA1051:Do not declare visible instance fields", Justification = "Dapper - Micro O/RM")]
[SuppressMessage("Design", "CA1708:Identifiers should differ by more than case", Justification = "Model 1:1 of database view")]
[SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "Database objects 1:1")]
public class ComputerDetection
{
	public int DetectionId { get; set; }
	public int NodeId { get; set; }
	public int DetectionKindId { get; set; }
}
