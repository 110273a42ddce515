/*
 * Registers a configuration callback that fills ASP.NET Core's ForwardedHeadersOptions from the
 * "ForwardedHeaders" configuration section. Plain properties are bound generically through a
 * filtered in-memory configuration first. List-valued and special settings are then read as
 * comma-separated strings and parsed leniently, so entries that fail to parse are dropped instead
 * of throwing. Each list replaces the framework's defaults only when its string is non-blank. The
 * callback runs when the options are resolved, not when it is registered.
 */
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;

namespace Mimerex.WebApp.Infrastructure;

public static class ForwardedHeadersConfig
{
    /// <summary>
    /// Configures forwarded headers options from appsettings.json
    /// </summary>
    /// <param name="services">The service collection</param>
    /// <param name="configuration">The configuration instance</param>
    public static void ConfigureForwardedHeaders(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ForwardedHeadersOptions>(options =>
        {
            // Bind all configurable properties from appsettings.json; ForwardedHeaders and ForwardLimit
            // are left to the lenient parsing below.
            new ConfigurationBuilder()
                .AddInMemoryCollection(configuration.GetSection("ForwardedHeaders").AsEnumerable(makePathsRelative: true)
                    .Where(kv => !kv.Key.Equals("ForwardedHeaders", StringComparison.OrdinalIgnoreCase)
                        && !kv.Key.Equals("ForwardLimit", StringComparison.OrdinalIgnoreCase)))
                .Build()
                .Bind(options);

            // Special handling for collections and complex types
            var knownProxiesString = configuration.GetSection("ForwardedHeaders:KnownProxies").Value;
            // Clearing only inside this check means a missing or blank setting keeps the
            // framework's default proxy list instead of emptying it.
            if (!string.IsNullOrWhiteSpace(knownProxiesString))
            {
                options.KnownProxies.Clear();
                var proxies = knownProxiesString.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var proxyIp in proxies)
                {
                    if (IPAddress.TryParse(proxyIp, out var ip))
                    {
                        options.KnownProxies.Add(ip);
                    }
                }
            }

            var knownNetworksString = configuration.GetSection("ForwardedHeaders:KnownNetworks").Value;
            if (!string.IsNullOrWhiteSpace(knownNetworksString))
            {
                options.KnownIPNetworks.Clear();
                var networks = knownNetworksString.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var network in networks)
                {
                    if (System.Net.IPNetwork.TryParse(network, out var ipNetwork))
                    {
                        options.KnownIPNetworks.Add(ipNetwork);
                    }
                }
            }

            // Handle Enum flags
            var forwardedHeadersString = configuration.GetSection("ForwardedHeaders:ForwardedHeaders").Value;
            if (!string.IsNullOrWhiteSpace(forwardedHeadersString))
            {
                // With "XForwardedFor, XForwardedProto", the two flags are ORed together. An
                // unrecognised name maps to None, which adds nothing to the OR, so a fully invalid
                // list yields None.
                options.ForwardedHeaders = forwardedHeadersString
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(s => Enum.TryParse<ForwardedHeaders>(s, out var h) ? h : ForwardedHeaders.None)
                    .Aggregate(ForwardedHeaders.None, (a, b) => a | b);
            }

            // Handle nullable integer
            var forwardLimitString = configuration.GetSection("ForwardedHeaders:ForwardLimit").Value;
            // ForwardLimit was excluded from the generic binding so that the "null" literal can be
            // handled here.
            if (!string.IsNullOrWhiteSpace(forwardLimitString))
            {
                // The literal "null" removes the limit; unparsable text keeps the default value.
                if (forwardLimitString.Equals("null", StringComparison.OrdinalIgnoreCase))
                {
                    options.ForwardLimit = null;
                }
                else if (int.TryParse(forwardLimitString, out var limit))
                {
                    options.ForwardLimit = limit;
                }
            }

            // Handle string collection
            var allowedHostsString = configuration.GetSection("ForwardedHeaders:AllowedHosts").Value;
            if (!string.IsNullOrWhiteSpace(allowedHostsString))
            {
                // With "example.com, *.example.com", the list is replaced with exactly those two
                // trimmed entries.
                options.AllowedHosts.Clear();
                var hosts = allowedHostsString.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var host in hosts)
                {
                    options.AllowedHosts.Add(host);
                }
            }
        });

    }
}
