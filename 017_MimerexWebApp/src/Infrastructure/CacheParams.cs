/*
 * Holds named integer tokens in the cache. Value returns the cached number, or stores a new random
 * one if none is cached. Each read also rewrites the entry with a fresh three-day expiry.
 * InvalidateCache removes the entry, so the next read gets a new number.
 */
using System;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Infrastructure
{
    public static class CacheParams
    {
        public static readonly ICacheParam SectionIcons = new CacheParam("SectionIcons");
        public static readonly ICacheParam ObjectIcons = new CacheParam("ObjectIcons");
        public static readonly ICacheParam MainPageBackground = new CacheParam("MainPageBackground");
        public static readonly ICacheParam Logo = new CacheParam("Logo");
        public static readonly ICacheParam CustomTheme = new CacheParam("CustomTheme");

        public interface ICacheParam
        {
            int Value { get; }
            void InvalidateCache();
        }

        private class CacheParam : ICacheParam
        {
            private const string cacheIdPrefix = "CacheParam_";
            private readonly string cacheId;
            private static Random randomInstance = new Random();

            public CacheParam(string name)
            {
                cacheId = cacheIdPrefix + name;
            }

            public int Value
            {
                get
                {
                    // randomInstance.Next is passed as the creator, so a miss stores a
                    // non-negative int.
                    var value = CacheUtil.GetOrCreateCachedItem(cacheId, randomInstance.Next, TimeSpan.FromDays(3), CacheUtil.SpecialCacheFlags.None);
                    // Writing the same value back restarts its three-day lifetime, so a token that
                    // keeps being read does not expire.
                    CacheUtil.UpdateOrCreateItem(cacheId, value, TimeSpan.FromDays(3), CacheUtil.SpecialCacheFlags.None);
                    return value;
                }
            }

            public void InvalidateCache()
            {
                CacheUtil.RemoveItem(cacheId);
            }
        }
    }
}
