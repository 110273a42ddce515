/*
 * Triggers the settings check alert by calling CheckSettings.SendAlert, with no logging or error
 * handling here.
 */
using Mimerex.API.Common;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    /// <inheritdoc cref="ISettingsService"/>
    internal class SettingsService : ServiceBase, ISettingsService
    {
        public SettingsService(ILogger<SettingsService> logger) : base(logger)
        {
        }

        /// <inheritdoc />
        public void SendAlert()
        {
            CheckSettings.SendAlert();
        }
    }
}
