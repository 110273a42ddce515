/*
 * Hands out one Compiler shared through the cache under a fixed key, built on first request or
 * after the one-day expiry, with the SwitchToDbCache flag passed along.
 */
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.Service.Infrastructure.Providers.Interfaces;
using System;

namespace Mimerex.Service.Infrastructure.Providers
{
  public class CompilerProvider : ICompilerProvider
  {
    public ICompiler GetCompiler()
    {
      return CacheUtil.GetOrCreateCachedItem("AS_AppCompiler",
                                              () => new Compiler(),
                                              TimeSpan.FromDays(1),
                                              CacheUtil.SpecialCacheFlags.SwitchToDbCache);
    }
  }
}
