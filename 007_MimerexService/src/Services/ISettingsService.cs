/*
 * Declares one parameterless, void operation whose name says it sends an alert.
 */
namespace Mimerex.Service.Services
{
    public interface ISettingsService
    {
        void SendAlert();
    }
}
