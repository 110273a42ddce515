/*
 * Result kinds of an Sccm scan, from NewDataAcquired at 0 to Cancelled at 5.
 */
namespace Mimerex.API.AM.Model.Detection.Sccm
{
    public enum SccmScanResultKind
    {
        NewDataAcquired = 0,
        NoChanges = 1,
        NoDataAvailable = 2,
        ComputerNotFound = 3,
        Error = 4,
        Cancelled = 5,
    }
}
