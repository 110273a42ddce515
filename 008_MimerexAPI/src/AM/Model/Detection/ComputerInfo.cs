namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// A computer in the tree as detection sees it: its node, the node of its set, its names and
/// identifiers, and whether it was just created or is removed.
/// </summary>
public class ComputerInfo
{
    public int PcNodeId { get; set; }
    public int SetNodeId { get; set; }
    public bool IsNewComputer { get; set; }
    public bool IsRemoved { get; set; }
    public string Hostname { get; set; }
    public string DnsDomain { get; set; }
    public string BiosSerialNumber { get; set; }
    public string MimerexAgentDeviceId { get; set; }

    /// <summary>
    /// Hostname with its DNS domain ("pc01" and "corp" give "pc01.corp"); the bare hostname when
    /// there is no domain, empty when there is no hostname.
    /// </summary>
    public string Fqdn
    {
        get
        {
            if (string.IsNullOrEmpty(Hostname)) return "";
            if (string.IsNullOrEmpty(DnsDomain)) return Hostname;
            return Hostname + "." + DnsDomain;
        }
    }
}
