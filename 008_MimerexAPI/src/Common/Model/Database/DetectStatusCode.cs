namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// States of a scan (tblDetect.lintDetectStatusId): a new request is queued (1), an imported
    /// scan is finished (2). Unknown and failed take ids from 101 up, which no known state uses.
    /// </summary>
    public enum DetectStatusCode
    {
        Queued = 1,
        Unknown = 101,
        Failed = 102
    }

    /// <summary>
    /// The same states under the name the service's scan requests use.
    /// </summary>
    public enum DsDetectStatus
    {
        Queued = DetectStatusCode.Queued
    }
}
