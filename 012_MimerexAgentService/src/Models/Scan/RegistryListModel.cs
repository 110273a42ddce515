/*
 * Registry key type, path and the values read under it.
 */
namespace Mimerex.AgentService.Models.Scan;

public class RegistryListModel
{
    public int Type { get; set; }

    public string Path { get; set; }

    public Dictionary<string, object> Values { get; set; }
}
