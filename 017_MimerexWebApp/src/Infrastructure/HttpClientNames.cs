/*
 * Holds names for named HTTP clients; nameof makes each string equal to its constant's name, so
 * renaming a constant changes its value.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.WebApp.Infrastructure
{
    public static class HttpClientNames
    {
        // HTTP Clients
        public const string CustomAppsWebService = nameof(CustomAppsWebService);
        public const string SettingsConnectionCheck = nameof(SettingsConnectionCheck);
    }
}
