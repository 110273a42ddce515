using Mimerex.API.Utils;
using Mimerex.Apps;

namespace Mimerex.Service.Services.Implementation;

/// <summary>
/// Returns an instance of <see cref="Compiler"/>. Because the compiler is expensive, it is cached for a day to preserve resources.
/// </summary>
public class CompilerProvider : ServiceBase, ICompilerProvider
{
    public CompilerProvider(ILogger<CompilerProvider> logger) : base(logger)
    {
    }
    public ICompiler GetCompiler()
    {
        // Cached under a fixed key for one day, so all callers share one compiler instance during
        // that time.
        return CacheUtil.GetOrCreateCachedItem("AS_AppCompiler", () => new Compiler(), TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.DontUseUnconditionally);
    }
}
