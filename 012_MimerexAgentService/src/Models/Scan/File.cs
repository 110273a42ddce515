/*
 * Scan record for one file: size, attributes, timestamps, version resource, and nullable last-run
 * time and run count.
 */
namespace Mimerex.AgentService.Models.Scan;

public class File
{
    public string Filename { get; set; }

    public long Size { get; set; }

    public FileAttributes Attributes { get; set; }

    public DateTime Created { get; set; }

    public DateTime Modified { get; set; }

    public DateTime Accessed { get; set; }

    public DateTime? LastRun { get; set; }

    public int? RunCount { get; set; }

    public FileVersionInfoModel FileVersionInfo { get; set; }
}
