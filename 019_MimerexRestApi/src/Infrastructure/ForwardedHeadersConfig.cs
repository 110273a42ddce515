/*
 * Fills ForwardedHeadersOptions from the "ForwardedHeaders" configuration section. A binder sets
 * the options first. Comma-separated string settings for proxies, networks, headers, hop limit and
 * allowed hosts then replace the bound values whenever they are non-blank. The delegate runs when
 * the options are first resolved, not when they are registered.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using System.Net;

namespace Mimerex.RestApi.Infrastructure;

public static class ForwardedHeadersConfig
{
    public static void ConfigureForwardedHeaders(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ForwardedHeadersOptions>(options =>
        {
            // Bind runs first, without ForwardedHeaders and ForwardLimit; the string settings below
            // then override the bound values whenever they are non-blank.
            new ConfigurationBuilder()
                .AddInMemoryCollection(configuration.GetSection("ForwardedHeaders").AsEnumerable(makePathsRelative: true)
                    .Where(kv => !kv.Key.Equals("ForwardedHeaders", StringComparison.OrdinalIgnoreCase)
                        && !kv.Key.Equals("ForwardLimit", StringComparison.OrdinalIgnoreCase)))
                .Build()
                .Bind(options);

            // Known Proxies: "127.0.0.1, 10.0.0.1"
            var knownNetworksValue = configuration.GetSection("ForwardedHeaders:KnownProxies").Value;
            if (!string.IsNullOrWhiteSpace(knownNetworksValue))
            {
                options.KnownProxies.Clear();

                var knownNetworks = knownNetworksValue
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                foreach (var ip in knownNetworks)
                {
                    if (IPAddress.TryParse(ip, out var ipAddress))
                        options.KnownProxies.Add(ipAddress);
                }
            }

            // Known Networks: "10.0.0.0/24, 172.16.0.0/12"
            var knownProxiesValue = configuration.GetSection("ForwardedHeaders:KnownNetworks").Value;
            // The same replace-then-parse rule applies here. Entries that TryParse rejects are
            // dropped after the list has already been cleared, so a value that is all invalid
            // leaves no known networks.
            if (!string.IsNullOrWhiteSpace(knownProxiesValue))
            {
                options.KnownIPNetworks.Clear();

                var knownNetworks = knownProxiesValue
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                foreach (var network in knownNetworks)
                {
                    if (System.Net.IPNetwork.TryParse(network, out var ipNetwork))
                        options.KnownIPNetworks.Add(ipNetwork);
                }
            }

            // Forwarded Headers (enum): "XForwardedFor, XForwardedProto"
            var forwardedHeadersValue = configuration.GetSection("ForwardedHeaders:ForwardedHeaders").Value;
            // Each name is parsed on its own and the results are OR-ed together. "XForwardedFor,
            // XForwardedProto" gives XForwardedFor | XForwardedProto. An unknown name maps to
            // None, so it adds nothing instead of failing.
            if (!string.IsNullOrWhiteSpace(forwardedHeadersValue))
            {
                options.ForwardedHeaders = forwardedHeadersValue
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(s => Enum.TryParse<ForwardedHeaders>(s, out var header) ? header : ForwardedHeaders.None)
                    .Aggregate(ForwardedHeaders.None, (a, b) => a | b);
            }

            // Forward Limit (null = unlimited): "null"
            var forwardLimitValue = configuration.GetSection("ForwardedHeaders:ForwardLimit").Value;
            if (!string.IsNullOrWhiteSpace(forwardLimitValue))
            {
                // "null" in any letter case removes the hop limit. Any other value that is not an
                // integer leaves the bound limit unchanged.
                if (forwardLimitValue.Equals("null", StringComparison.OrdinalIgnoreCase))
                    options.ForwardLimit = null;
                else if (int.TryParse(forwardLimitValue, out var limit))
                    options.ForwardLimit = limit;
            }

            // Allowed Hosts: "example.com, api.example.com"
            var allowedHostsValue = configuration.GetSection("ForwardedHeaders:AllowedHosts").Value;
            if (!string.IsNullOrWhiteSpace(allowedHostsValue))
            {
                // After clearing, hosts are added exactly as written, only trimmed, with no
                // further validation.
                options.AllowedHosts.Clear();

                var allowedHosts = allowedHostsValue
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                foreach (var host in allowedHosts)
                {
                    options.AllowedHosts.Add(host);
                }
            }
        });
    }
}
