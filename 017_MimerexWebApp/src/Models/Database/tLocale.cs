/*
 * Maps dbo.tLocale rows and offers static lookups by locale id. GetLocaleAbbr, GetCultureInfo and
 * GetDefaultDbLocaleId keep their query results through CacheUtil for MinutesToCache.
 * GetLocaleName and the two Suggest methods query on every call. Every query runs on the
 * connection and transaction of a scope from ConnectionScope.Get().
 */
using System.Linq;

using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.tLocale")]
    public class tLocale
	{
		public virtual bool bLocaleEnabled { get; set; }

		public virtual string CultureCode { get; set; }

		[ExplicitKey]
		public virtual int iLocaleId { get; set; }

		public virtual string sLangAbbr { get; set; }

		public virtual string sLocale { get; set; }

		/// <summary>
		/// Lifetime handed to CacheUtil by the three cached lookups.
		/// </summary>
		const int MinutesToCache = 120;

        public static string GetLocaleAbbr(int localeId)
        {
            // Keyed by locale id alone, so locale 3 is stored as LocaleAbbr:3; an unknown id gives
            // null from FirstOrDefault.
            string cacheKey = "LocaleAbbr:" + localeId;

			return CacheUtil.GetOrCreateCachedItem(
				cacheKey,
				() =>
				{
					using (ScopeInfo s = ConnectionScope.Get())
					{
						return s.Connection.Query<string>("SELECT sLangAbbr from tLocale where iLocaleId=@LocaleId", new { LocaleId = localeId }, s.Transaction).FirstOrDefault();
					}
				},
				MinutesToCache);
        }

        /// <summary>
        /// Returns the CultureCode text from tLocale, not a CultureInfo object, cached under
        /// CultureInfo: plus the id.
        /// </summary>
        public static string GetCultureInfo(int localeId)
        {
			string cacheKey = "CultureInfo:" + localeId;

			return CacheUtil.GetOrCreateCachedItem(
				cacheKey,
				() =>
				{
					using (ScopeInfo s = ConnectionScope.Get())
					{
						return s.Connection.Query<string>("SELECT CultureCode from tLocale where iLocaleId=@LocaleId", new { LocaleId = localeId }, s.Transaction).FirstOrDefault();
					}
				},
				MinutesToCache);
        }

		public static string GetLocaleName(int localeId)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				string lr = s.Connection.Query<string>("SELECT sLocale FROM tLocale WHERE iLocaleId = @localeId", new { localeId }, s.Transaction).FirstOrDefault();

				return lr;
			}
		}

		public static int GetDefaultDbLocaleId()
		{
			int DefaultLocaleIdDbFetch()
			{
				using (ScopeInfo s = ConnectionScope.Get())
				{
					// NULLIF turns a DefaultLanguageId value of 0 into NULL, so COALESCE falls
					// back to tDb.iDbLocaleId; for example, property 0 with iDbLocaleId 1033 gives
					// 1033, and property 1031 gives 1031.
					return
						s.Connection.Query<int>(
								@"SELECT COALESCE(NULLIF((SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), 0), (SELECT iDbLocaleId FROM tDb))"
							, transaction: s.Transaction)
							.FirstOrDefault();
				}
			}
			// The local function is the cache factory, so the database is read only when no cached
			// value exists.
			return
				CacheUtil.GetOrCreateCachedItem(
					"DefaultDbLocaleId"
					, DefaultLocaleIdDbFetch
					, MinutesToCache);
		}

		public static System.Globalization.CultureInfo GetDefaultDbCultureInfo()
		{
			// The locale id is used as a culture identifier, and CultureInfo.GetCultureInfo throws
			// CultureNotFoundException when that number is not a known culture.
			return System.Globalization.CultureInfo.GetCultureInfo(GetDefaultDbLocaleId());
		}

		public static object SuggestOne(int id)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				// Non-generic Query returns a dynamic row with iLocaleId and sLocale, or null when
				// the id is unknown.
				object lo = s.Connection.Query(@"
                    SELECT iLocaleId, sLocale FROM tLocale WHERE iLocaleId = @localeId", new { localeId = id }, s.Transaction).FirstOrDefault();
				return lo;
			}
		}

		public static object SuggestLocale(int id)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				// Reads from vLang but aliases intNameLangId and txtLang to iLocaleId and sLocale,
				// so callers see the same members as SuggestOne.
				object lo = s.Connection.Query(@"
                    select intNameLangId iLocaleId, txtLang sLocale from vLang WHERE intNameLangId = @localeId", new { localeId = id }, s.Transaction).FirstOrDefault();
				return lo;
			}
		}




	}
}
