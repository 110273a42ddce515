namespace Mimerex.WebApp.Models.Processes;

/// <summary>
/// How does the process affect node health score? Computed by this assumption: when multiple processes are open, where one of them
/// is Incident and another one is Change, we should display the overall impact as Change
/// </summary>
public enum ObjectHealthImpact
{
    /// <summary>
    /// Starts at 1; per the summary, Change outranks Incident when both are open.
    /// </summary>
    None = 1,
    Incident,
    Change,
}
