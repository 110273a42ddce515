/*
 * Returns a Compiler kept in the cache for one day under a fixed key, so calls within that time
 * reuse it.
 */
using Mimerex.API.Utils;
using Mimerex.Apps;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
namespace Mimerex.WebApp.Service.Common
{
	public class CompilerProvider : ICompilerProvider
	{
		public ICompiler GetCompiler()
		{
			return CacheUtil.GetOrCreateCachedItem("WA_AppCompiler", () => new Compiler(), TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.NoCompression);
		}
	}
}
