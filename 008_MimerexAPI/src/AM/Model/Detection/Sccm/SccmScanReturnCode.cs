/*
 * Sccm scan return codes: OK is 0, and the rest split HW and SW cases before ending with
 * ConnectionFailed and Cancelled.
 */
namespace Mimerex.API.AM.Model.Detection.Sccm
{
    public enum SccmScanReturnCode
    {
        OK = 0,
        PCNotFound = 1,
        NoHWChanges = 2,
        NoSWChanges = 3,
        NoHWScan = 4,
        NoSWScan = 5,
        ImportHWFailed = 6,
        ImportSWFailed = 7,
        ConnectionFailed = 8,
        Cancelled = 9,
    }
}
