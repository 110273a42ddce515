namespace Mimerex.API.AM.Repository.Interfaces;

/// <summary>
/// Used to decide whether Intune software data is current.
/// </summary>
internal interface IIntuneRepository
{
    /// <summary>
    /// Returns true if there were any intune sw scans in last 90 days.
    /// </summary>
    public bool HasIntuneSwScanInLast90Days();
}
