/*
 * Store app record: id, version, names, install path and date, plus a validity flag.
 */
namespace Mimerex.AgentService.Models.Scan;

public class StoreApp
{
    public string ProgramId { get; set; }

    public string Version { get; set; }

    public string DisplayName { get; set; }

    public string PublisherDisplayName { get; set; }

    public string Path { get; set; }

    public string InstallDate { get; set; }

    public bool IsValidApp { get; set; }
}
