namespace Mimerex.API.AM.Model.Detection.Sccm;

/// <summary>
/// The next scan request due for an SCCM (WMI / remote Windows) scan
/// (SccmRepository.GetOneFreeScanRequestAsync).
/// </summary>
public class SccmScanRequest
{
    /// <summary>tblDetect.intDetectId.</summary>
    public int ScanId { get; set; }

    /// <summary>Node id of the computer to scan.</summary>
    public int ComputerId { get; set; }

    /// <summary>NodeCust.Hostname of the computer.</summary>
    public string ComputerName { get; set; }

    /// <summary>Detect method id (tblDetectOpts.lintDetectMethodId).</summary>
    public int ScanMethod { get; set; }

    /// <summary>Detect kind id (hardware or software).</summary>
    public int ScanKind { get; set; }

    /// <summary>
    /// A system-created automatic request for a computer whose autonomous agent reported within
    /// the last 7 days: the agent is expected to deliver the scan instead.
    /// </summary>
    public bool WaitingForAutonomousAgent { get; set; }
}
