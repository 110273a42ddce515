/*
 * Counts computers and other objects, each with an optional timeout, and sends an alert.
 */
namespace Mimerex.API.Common.Service.Interfaces;

public interface ICheckSettingsService
{
    int GetComputersCount(TimeSpan? timeout = null);
    int GetOtherObjectsCount(TimeSpan? timeout = null);
    void SendAlert();
}
