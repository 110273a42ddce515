/*
 * Folder path with the scanned files found in it.
 */
namespace Mimerex.AgentService.Models.Scan;

public class Folder
{
    public string Path { get; set; }

    public List<File> Files { get; } = [];
}
