/*
 * Usage data for one executable: its path, run count and last run time.
 */
namespace Mimerex.AgentService.Models.Scan;

public class PrefetchFile
{
    public string Filename { get; set; }

    public string ProcessPath { get; set; }

    public string ProcessExe { get; set; }

    public int RunCount { get; set; }

    public DateTime? LastRunTime { get; set; }
}
