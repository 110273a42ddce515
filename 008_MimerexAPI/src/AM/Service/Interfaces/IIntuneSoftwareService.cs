/*
 * A single synchronous flag query that reports whether Intune software detection is enabled.
 */
namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IIntuneSoftwareService
    {
        bool IsSoftwareDetectionEnabled();
    }
}
