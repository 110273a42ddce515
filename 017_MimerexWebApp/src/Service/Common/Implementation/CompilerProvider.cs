/*
 * Builds one Compiler and keeps it in CacheUtil under the fixed key "WA_AppCompiler" for a day,
 * cached without language variation.
 */
using Mimerex.API.Utils;
using Mimerex.Apps;
using System;

namespace Mimerex.WebApp.Service.Common.Implementation
{
  public class CompilerProvider : ICompilerProvider
  {
    public ICompiler GetCompiler()
    {
      return CacheUtil.GetOrCreateCachedItem<Compiler>(
          "WA_AppCompiler",
          () => { return new Compiler(); },
          TimeSpan.FromDays(1.0),
          CacheUtil.SpecialCacheFlags.NoLanguageVariation);

    }
  }
}
