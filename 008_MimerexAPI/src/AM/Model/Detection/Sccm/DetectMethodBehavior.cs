namespace Mimerex.API.AM.Model.Detection.Sccm
{
    /// <summary>
    /// How a scan method reaches the computer (DetectMethod.BehaviorId); the scan queue takes
    /// methods of these two behaviours.
    /// </summary>
    public enum DetectMethodBehavior
    {
        Wmi = 1,
        WinRemote = 6,
    }

    /// <summary>
    /// Scan methods (tblDetectOpts.lintDetectMethodId) the scan queue names.
    /// </summary>
    public enum DetectMethodCode
    {
        WbemScript = 5,
    }
}
