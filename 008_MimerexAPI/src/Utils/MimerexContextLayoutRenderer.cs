using System;
using System.Text;
using Mimerex.API.Setting;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// NLog layout renderer "${mimerex-context:item=...}" writing one value of the current Mimerex
    /// application context (ProviderSetting.ApplicationContextProvider): PersonId (the default),
    /// ApplicationName, UserIPAddress, UserComputerName, DatabaseName or Organization. The
    /// connection string is deliberately not offered. Writes nothing when no provider is set, the
    /// item is unknown, or reading the value throws (logging must never fail because of it).
    /// </summary>
    [LayoutRenderer("mimerex-context")]
    public class MimerexContextLayoutRenderer : LayoutRenderer
    {
        /// <summary>Which context value to write; case-insensitive.</summary>
        [DefaultParameter]
        public string Item { get; set; } = "PersonId";

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            var provider = ProviderSetting.ApplicationContextProvider;
            if (provider == null)
                return;

            try
            {
                var value = (Item ?? "PersonId").ToLowerInvariant() switch
                {
                    "personid" => provider.GetCurrentPersonId().ToString(),
                    "applicationname" => provider.GetApplicationName(),
                    "useripaddress" => provider.GetUserIPAddress(),
                    "usercomputername" => provider.GetUserComputerName(),
                    "databasename" => provider.GetDatabaseName(),
                    "organization" => provider.GetOrganization(),
                    _ => null
                };
                builder.Append(value);
            }
            catch (Exception)
            {
                // The context may not be available (no request, no database yet).
            }
        }
    }
}
