/*
 * Registers how ForwardedHeadersOptions are filled from the ForwardedHeaders configuration
 * section. The options are first bound from the section. Then each comma-separated string setting
 * that is present replaces the matching list or value. The delegate runs when the options are
 * first built, not at registration.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Net;

namespace Mimerex.CustomApps.WebService.Infrastructure
{
    public static class ForwardedHeadersConfig
    {
        public static void ConfigureForwardedHeaders(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Bind from configuration
                configuration.GetSection("ForwardedHeaders").Bind(options);

                var knownProxies = configuration["ForwardedHeaders:KnownProxies"];
                if (!string.IsNullOrWhiteSpace(knownProxies))
                {
                    options.KnownProxies.Clear();
                    foreach (var proxy in knownProxies.Split(
                        ',',
                        StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        if (IPAddress.TryParse(proxy, out var ip))
                            options.KnownProxies.Add(ip);
                    }
                }
                
                var knownNetworks = configuration["ForwardedHeaders:KnownNetworks"];
                if (!string.IsNullOrWhiteSpace(knownNetworks))
                {
                    options.KnownIPNetworks.Clear();
                    foreach (var network in knownNetworks.Split(
                        ',',
                        StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        if (System.Net.IPNetwork.TryParse(network, out var net))
                            options.KnownIPNetworks.Add(net);
                    }
                }

                var forwardedHeaders = configuration["ForwardedHeaders:ForwardedHeaders"];
                if (!string.IsNullOrWhiteSpace(forwardedHeaders))
                {
                    // Names are ORed together, so XForwardedFor,XForwardedProto sets both flags.
                    // An unknown name maps to None and adds nothing, so a list of only unknown
                    // names yields None.
                    options.ForwardedHeaders =
                        forwardedHeaders.Split(
                                ',',
                                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                            .Select(s => Enum.TryParse(s, out ForwardedHeaders h) ? h : ForwardedHeaders.None)
                            .Aggregate(ForwardedHeaders.None, (a, b) => a | b);
                }

                var forwardLimit = configuration["ForwardedHeaders:ForwardLimit"];
                if (!string.IsNullOrWhiteSpace(forwardLimit))
                {
                    // The word null, in any letter case, removes the hop limit; any other
                    // non-integer leaves the bound value unchanged.
                    if (forwardLimit.Equals("null", StringComparison.OrdinalIgnoreCase))
                        options.ForwardLimit = null;
                    else if (int.TryParse(forwardLimit, out var limit))
                        options.ForwardLimit = limit;
                }

                var allowedHosts = configuration["ForwardedHeaders:AllowedHosts"];
                if (!string.IsNullOrWhiteSpace(allowedHosts))
                {
                    // Host entries are added as written, with no validation.
                    options.AllowedHosts.Clear();
                    foreach (var host in allowedHosts.Split(
                        ',',
                        StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        options.AllowedHosts.Add(host);
                    }
                }
            });
        }
    }
}
