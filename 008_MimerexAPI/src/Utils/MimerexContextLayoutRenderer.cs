using Mimerex.API.Setting;
using NLog;
using NLog.LayoutRenderers;
using System.Text;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// NLog layout renderer ${mimerex-context:item=...} that writes one value of the application
    /// context (ProviderSetting.ApplicationContextProvider): person, application, ip, computer,
    /// database or organization. Without a context provider it writes nothing.
    /// </summary>
    [LayoutRenderer("mimerex-context")]
    public class MimerexContextLayoutRenderer : LayoutRenderer
    {
        /// <summary>
        /// Which value to write; the database name when not set.
        /// </summary>
        public string Item { get; set; } = "database";

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            var provider = ProviderSetting.ApplicationContextProvider;
            if (provider == null)
            {
                return;
            }

            switch (Item?.ToLowerInvariant())
            {
                case "person":
                    builder.Append(provider.GetCurrentPersonId());
                    break;
                case "application":
                    builder.Append(provider.GetApplicationName());
                    break;
                case "ip":
                    builder.Append(provider.GetUserIPAddress());
                    break;
                case "computer":
                    builder.Append(provider.GetUserComputerName());
                    break;
                case "organization":
                    builder.Append(provider.GetOrganization());
                    break;
                default:
                    builder.Append(provider.GetDatabaseName());
                    break;
            }
        }
    }
}
