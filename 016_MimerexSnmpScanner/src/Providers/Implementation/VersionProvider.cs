using Mimerex.Snmp.Scanner.Services;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace Mimerex.Snmp.Scanner.Providers.Implementation;

/// <summary>
/// Provider for assembly utilities
/// </summary>
public class VersionProvider : ServiceBase, IVersionProvider
{
    /// <summary>
    /// Basic constructor.
    /// </summary>
    /// <param name="logger">Logger.</param>
    public VersionProvider(ILogger<VersionProvider> logger) : base(logger)
    {
    }

    /// <summary>
    /// Get the executing assembly version (first three parts).
    /// </summary>
    /// <returns>Assembly version.</returns>
    public string? GetExecutingAssemblyVersion()
    {
        logger.LogTrace("");

        return Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
    }
}
