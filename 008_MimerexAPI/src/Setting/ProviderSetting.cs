/*
 * Static hooks a host sets to supply or replace library behaviour, and each is null until
 * assigned. CacheSettingsProvider and ExternalConfigurationProvider can only be read inside this
 * assembly. A non-null CustomAppsClientService replaces the container-built client.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;

namespace Mimerex.API.Setting;

public static class ProviderSetting
{
    public static IDbConnectionProvider? ConnectionProvider { get; set; }

    public static IApplicationContextProvider? ApplicationContextProvider { get; set; }

    public static ICacheSettingsProvider? CacheSettingsProvider { internal get; set; }

    public static IWebServiceAuthenticationProvider? WebServiceAuthenticationProvider { get; set; }

    public static IBackgroundJobClientProvider? BackgroundJobClientProvider { get; set; }

    public static IExternalConfiguration? ExternalConfigurationProvider { internal get; set; }

    public static ICustomAppsClientService? CustomAppsClientService { get; set; }
}
