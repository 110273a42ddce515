/*
 * Chooses the UI culture for each request. An anonymous user gets the first Accept-Language entry
 * that matches a supported culture; if nothing matches, the request falls through to the person
 * lookup. A signed-in person gets their stored locale or the database default, but on a required
 * first-login setup while still on the default, a matching browser language takes precedence. No
 * current person, or any exception, gives en-US.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Infrastructure
{
	public class MimerexRequestCultureProvider : IRequestCultureProvider
	{
		/// <summary>
		/// Eleven cultures are built once when the type loads, and GetSupportedLanguageName matches
		/// requests only against these.
		/// </summary>
		private static readonly List<CultureInfo> SupportedCultures = new[]
		{
			 "bg-BG", "cs-CZ", "de-DE", "en-US", "hr-HR", "hu-HU", "pl-PL", "ro-RO", "sk-SK", "sr-Latn-RS", "sr-Latn-BA"
		  }
			.Select(name => new CultureInfo(name))
			.ToList();

		public Task<ProviderCultureResult> DetermineProviderCultureResult(HttpContext httpContext)
		{
			try
			{
				if (!httpContext.User.Identity.IsAuthenticated)
				{
					var supportedCultureName = GetSupportedLanguageName(httpContext);
					if (supportedCultureName != null)
					{
						return Task.FromResult(new ProviderCultureResult(supportedCultureName));
					}
				}

				var currentPersonService = httpContext.RequestServices.GetRequiredService<ICurrentPersonService>();
				var currentPerson = currentPersonService.GetCurrentPerson();
				if (currentPerson != null)
				{
					var defaultLocaleId = tLocale.GetDefaultDbLocaleId();

					var personLocaleId = currentPerson.iPersonLocaleId.HasValue
						? currentPerson.iPersonLocaleId.Value
						: defaultLocaleId;

					// The locale id is used as a culture identifier; an unknown id makes the
					// constructor throw, and the catch below turns that into en-US.
					var cultureInfo = new CultureInfo(personLocaleId);

					if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup && currentPersonService.IsUserFirstLogin() && personLocaleId == defaultLocaleId)
					{
						var supportedCultureName = GetSupportedLanguageName(httpContext);
						if (supportedCultureName != null)
						{
							return Task.FromResult(new ProviderCultureResult(supportedCultureName));
						}
					}

					return Task.FromResult(new ProviderCultureResult(cultureInfo.Name));
				}
				return Task.FromResult(new ProviderCultureResult("en-US"));
			}
			catch (Exception)
			{
				return Task.FromResult(new ProviderCultureResult("en-US"));
			}
		}

		/// <summary>
		/// Walks the Accept-Language entries in header order, ignoring quality weights. An exact
		/// case-insensitive name match wins; otherwise the first supported culture with the same
		/// two-letter language is used. For example, "de-AT" gives de-DE, and "sr" gives sr-Latn-RS
		/// because it is listed before sr-Latn-BA. With no match it returns null.
		/// </summary>
		public static string GetSupportedLanguageName(HttpContext httpContext)
		{
			IList<StringWithQualityHeaderValue> requestedCultures = httpContext.Request.GetTypedHeaders().AcceptLanguage;
			if (requestedCultures == null)
				return null;

			foreach (var requestedCulture in requestedCultures)
			{
				var cultureName = requestedCulture.Value.ToString();
				if (!string.IsNullOrEmpty(cultureName))
				{
					var cultureInfo = SupportedCultures.FirstOrDefault(c => c.Name.Equals(cultureName, StringComparison.CurrentCultureIgnoreCase));
					if (cultureInfo == null)
					{
						var twoLetterIsoLanguageName = cultureName.Length >= 2 ? cultureName.Substring(0, 2) : cultureName;
						cultureInfo = SupportedCultures.FirstOrDefault(c =>
							c.TwoLetterISOLanguageName.Equals(twoLetterIsoLanguageName, StringComparison.CurrentCultureIgnoreCase));
					}
					if (cultureInfo != null)
					{
						return cultureInfo.Name;
					}
				}
			}
			return null;
		}
	}
}
