/*
 * Outcomes of loading a detection, numbered 0 to 14, with three alias names that share the values
 * of Ok, OldDetection and ErrorComputerSystemNotFound.
 */
namespace Mimerex.API.AM.Model.Detection
{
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
        ErrorExtractingJson = 8,
        // The web app's scan-loading page names these outcomes so.
        OK = Ok,
        /// <summary>
        /// An alias shares its value, so Enum.ToString on 3 may print either name.
        /// </summary>
        NewerScanExist = OldDetection,
        DataIsCorrupted = ErrorComputerSystemNotFound,
        Warning = 9,
        LatestScanExist = 10,
        InvalidParentNode = 11,
        MultipleMatched = 12,
        LicenseNameConflict = 13,
        Error = 14
    }
}
