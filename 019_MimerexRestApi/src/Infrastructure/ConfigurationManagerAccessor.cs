using Microsoft.Extensions.Configuration;

namespace Mimerex.RestApi.Infrastructure
{
    /// <summary>
    /// The host's configuration for code that has no DI at hand; Program sets it at start.
    /// </summary>
    public static class ConfigurationManagerAccessor
    {
        public static IConfiguration Configuration { get; set; }
    }
}
