using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// A scan as read from its file (XML or JSON) before it is stored: which computer and scan it
/// belongs to, what kind it is, what it holds and how reading it went.
/// </summary>
public partial class ScanInfo
{
    /// <summary>Outcome of reading a scan file.</summary>
    public enum LoadStatus
    {
        Ok,
        DataCorrupted,
        CabNotSupportedOnThisPlatform,
        // The web app's scan-loading page names these outcomes so.
        OK = Ok,
        Corrupted = DataCorrupted,
        Warning = 3,
        ScanExist = 4,
        TargetNotExist = 5,
        MultipleTarget = 6,
        LicenseNameConflict = 7,
        Error = 8
    }

    public LoadStatus Status { get; set; }
    public Detection.ScanDataType ScanDataType { get; set; }
    public Detection.Kind ScanType { get; set; }
    public int ScanId { get; set; }
    public DateTime CreatedDate { get; set; }
    public string ComputerName { get; set; }
    public string DnsDomain { get; set; }
    public int? ComputerNodeId { get; set; }
    public bool Win32ComputerSystemExists { get; set; }
    public bool IsFullSwScan { get; set; }
    public string SwInclude { get; set; }
    public string SwExclude { get; set; }
    public AgentData AgentData { get; set; }
    public ScanJsonModel JsonModel { get; set; }
    public List<DetectionMessage> Messages { get; set; } = new List<DetectionMessage>();

    /// <summary>Computer name with its DNS domain, or the bare name when there is no domain.</summary>
    public string FqdnHostname => string.IsNullOrEmpty(DnsDomain) ? ComputerName : ComputerName + "." + DnsDomain;

    // What the web app's scan-loading page keeps with each scan it lists: the uploaded file's name
    // and whether the user ticked it for loading.
    public string FileName { get; set; }
    public bool Load { get; set; }
}
