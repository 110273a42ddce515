/*
 * Aggregates setup sections into counts, estimated times and a completion percent.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup;

public class InitialSetupLayoutViewModel
{
    public List<InitialSetupSectionViewModel> Sections { get; set; } = [];


    public int Total => Sections?.Count ?? 0;
    public int Done => Sections?
        .Count(s => s.IsCompleted) ?? 0;
    public long TotalTime => Sections?
        .Sum(s => (long)s.EstimatedTime) ?? 0;
    public long DoneTime => Sections?
        .Where(s => s.IsCompleted)
        .Sum(s => (long)s.EstimatedTime) ?? 0;
    /// <summary>
    /// The percent is weighted by estimated time: done time 15 of 41 gives 1500/41 = 36.59, shown
    /// as 37, and an exact .5 always rounds up.
    /// </summary>
    public int Percent => (int)Math.Round(DoneTime * 100.0 / TotalTime,MidpointRounding.AwayFromZero);
}
