namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// Codes of a detection (scan) as tblDetect stores them, and the scan format.
/// </summary>
public class Detection
{
    /// <summary>tblDetect.lintDetectKindId.</summary>
    public enum Kind
    {
        Hardware = 1,
        Software = 2,
        /// <summary>
        /// The scan action kinds (tblDetectAction.lintDetectActionKindId) as 007's evaluation
        /// names them: 1 the computer's own evaluation, 2 the server's.
        /// </summary>
        AMComputer = 1,
        AMServer = 2
    }

    /// <summary>How a detection came about (tblDetectOpts.lintDetectMethodId, tblDetect.DetectSourceMethod).</summary>
    public enum Method
    {
        None = 0,
        RQ = 1,
        Manual = 2,
        Automatic = 5,
        AutonomousAgent = 7,
        MicrosoftIntune = 9
    }

    /// <summary>tblDetect.lintDetectStatusId.</summary>
    public enum Status
    {
        Created = 1,
        Imported = 2,
        Finished = 3,
        RepeatCreated = 4
    }

    /// <summary>Format of an uploaded scan.</summary>
    public enum ScanDataType
    {
        Xml,
        Json
    }

    /// <summary>
    /// The scan type as JSON scans name it: "Hw" or "Sw".
    /// </summary>
    public static string ToAliasString(Kind kind)
    {
        return kind switch
        {
            Kind.Hardware => "Hw",
            Kind.Software => "Sw",
            _ => kind.ToString()
        };
    }
}
