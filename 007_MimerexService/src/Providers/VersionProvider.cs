using System.Reflection;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Providers;

public class VersionProvider : ServiceBase, IVersionProvider
{
    public VersionProvider(ILogger<VersionProvider> logger)
        : base(logger)
    {
    }

    /// <summary>
    /// Returns only the first three parts of the version, for example 4.2.1 from 4.2.1.0. This
    /// throws if the assembly has no version.
    /// </summary>
    public string GetExecutingAssemblyVersion()
    {
        logger.LogTrace("");

        var v = Assembly.GetExecutingAssembly().GetName().Version;
        return v.ToString(3);
    }
}
