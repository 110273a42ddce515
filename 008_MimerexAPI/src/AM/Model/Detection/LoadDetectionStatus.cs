namespace Mimerex.API.AM.Model.Detection
{
    /// <summary>
    /// Outcome of loading a detection result.
    /// </summary>
    public enum LoadDetectionStatus
    {
        Unknown = 0,
        Ok = 1,
        ErrorComputerSystemNotFound = 2,
        OldDetection = 3,
        OverLicence = 4,
        RecycledComputer = 5,
        NotCreatedBecauseNotAllowed = 6,
        CabNotSupportedOnThisPlatform = 7,
        ErrorExtractingJson = 8
    }
}
