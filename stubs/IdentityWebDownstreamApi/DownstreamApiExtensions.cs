// Stand-in for Microsoft.Identity.Web.DownstreamApi (not served here): registers a named downstream
// API's options (base URL, scopes, ...) from configuration, where a token provider reads them.
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Abstractions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DownstreamApiExtensions
    {
        /// <summary>Binds the named <see cref="DownstreamApiOptions"/> to the given configuration section.</summary>
        public static IServiceCollection AddDownstreamApi(this IServiceCollection services, string serviceName, IConfiguration configuration)
        {
            services.AddOptions<DownstreamApiOptions>(serviceName).Bind(configuration);
            return services;
        }
    }
}
