/*
 * Loads and saves the language, default time zone and automatic content translation settings. Get
 * fills the model from tLocale, tProperty, DbProperty, configuration and ILocaleService. Save
 * first writes each listed language's enabled flag and deletes the translations of disabled ones.
 * It then stores the default language and time zone and, when the feature is activated, the
 * translation key and location. IsAutomaticTranslationFunctional tests a key with a real
 * Translations.Translate call and changes the DbProperty translation settings whichever way it
 * ends. AddLanguageModel supplies locale lookups, and Languages carries one locale row with its
 * enabled flag.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Models.Settings;

public class LanguagesAndDefaultTimeZoneModel
{
	// Key of the form's summary message for the translation check; never filled.
	public string TranslationSummary { get; set; }

	/// <summary>
	/// Get puts this placeholder into ContentTranslationServiceKey when a key is already stored, so
	/// the stored key itself is not placed on the model. ResolveKey turns it back into the
	/// DbProperty key, so posting the placeholder unchanged keeps the existing key.
	/// </summary>
	private const string KeyUnchangedSentinel = "{*********}";

	public string DatabaseLanguage { get; set; }
	public List<Languages> Languages { get; set; }
	public int ImportComplete { get; set; }

	public bool AutomaticContentTranslationEnabled { get; set; }
	public bool IsTranslationServiceCustom { get; set; }
	public string ContentTranslationServiceKey { get; set; }
	public string ContentTranslationServiceLocation { get; set; }
	public bool ContentTranslationSecretsFilledInConfig { get; set; }

	public int DefaultLanguageId { get; set; }
	public IEnumerable<SelectListItem> AllEnabledLocales { get; set; }

	public string DefaultTimeZoneUid { get; set; }
	public IEnumerable<SelectListItem> AllTimeZones { get; set; }

	public static LanguagesAndDefaultTimeZoneModel Get(IConfiguration configuration, ILocaleService localeService)
	{
		var model = new LanguagesAndDefaultTimeZoneModel();

		model.IsTranslationServiceCustom = true;

		using (var scope = ConnectionScope.Get())
		{
			// The database language is the locale named by the first tblVersion row's intLangId,
			// or null if nothing matches.
			model.DatabaseLanguage = scope.Connection
				.Query<string>("SELECT sLocale FROM tLocale WHERE iLocaleId = (SELECT TOP 1 intLangId FROM tblVersion)")
				.FirstOrDefault();

			// Only enabled locales other than the database language are listed, so the list Get
			// builds keeps the database language out of the enable and delete steps in Save.
			model.Languages = scope.Connection
				.Query<Languages>(
					@"SELECT iLocaleId, sLocale, bLocaleEnabled AS enabled
                FROM tLocale
                WHERE bLocaleEnabled = 1 AND iLocaleId NOT IN (SELECT TOP 1 intLangId FROM tblVersion)
                ORDER BY sLocale")
				.ToList();

			var existingTranslationKey = scope.Connection.QueryFirstOrDefault<string>(
				"SELECT sPropertyValue FROM tProperty WHERE sProperty = 'AutomaticContentTranslation.Key'");
			model.ContentTranslationServiceLocation = scope.Connection.QueryFirstOrDefault<string>(
				"SELECT sPropertyValue FROM tProperty WHERE sProperty = 'AutomaticContentTranslation.Location'");

			// Any non-empty stored key becomes the placeholder; an empty or missing key gives
			// null.
			model.ContentTranslationServiceKey = !string.IsNullOrEmpty(existingTranslationKey)
				? KeyUnchangedSentinel
				: null;
		}

		model.ImportComplete = -1;
		model.AutomaticContentTranslationEnabled = DbProperty.AutomaticContentTranslation_Enabled;

		var key = configuration["AutomaticContentTranslationKey"];
		var location = configuration["AutomaticContentTranslationLocation"];
		model.ContentTranslationSecretsFilledInConfig = !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(location);
		// This replaces the true set at the start: custom means both the stored key and the stored
		// location are non-empty. The override below forces true whenever configuration lacks a
		// key or location. It therefore stays false only when configuration has both and the
		// database lacks one, e.g. config key and location set with an empty stored location.
		model.IsTranslationServiceCustom = !string.IsNullOrEmpty(DbProperty.AutomaticContentTranslation_Key)
		                                   && !string.IsNullOrEmpty(model.ContentTranslationServiceLocation);

		if (!model.ContentTranslationSecretsFilledInConfig)
		{
			model.IsTranslationServiceCustom = true;
		}

		model.AllEnabledLocales = localeService.GetEnabledLanguages();
		model.AllTimeZones = localeService.GetAllTimeZones();

		model.DefaultLanguageId = DbProperty.DefaultLanguageId;
		model.DefaultTimeZoneUid = DbProperty.DefaultTimeZone;

		return model;
	}

	/// <summary>
	/// Returns the stored DbProperty key when the form still holds the placeholder, otherwise the
	/// typed value, which may be null or empty.
	/// </summary>
	private string ResolveKey()
	{
		if (ContentTranslationServiceKey == KeyUnchangedSentinel)
		{
			return DbProperty.AutomaticContentTranslation_Key;
		}

		return ContentTranslationServiceKey;
	}

	/// <summary>
	/// Language changes run first; the default language and time zone are written next and their
	/// cached entries removed. Translation settings change only when ActivationHelper reports the
	/// feature activated. Enabled with a custom service stores the resolved key and location; any
	/// other combination clears both to null while the enabled flag is still saved.
	/// </summary>
	public void Save(IDbMaintenanceRepository dbMaintenanceRepository)
	{
		UpdateLanguages(dbMaintenanceRepository);

		string prefix = "tProperty_";
		DbProperty.DefaultLanguageId = DefaultLanguageId;
		DbProperty.DefaultTimeZone = DefaultTimeZoneUid;

		CacheUtil.RemoveItem($"{prefix}DefaultLanguageId");
		CacheUtil.RemoveItem($"{prefix}DefaultTimeZone");
		CacheUtil.RemoveItem($"DefaultDbLocaleId");

		if (ActivationHelper.IsAutomaticContentTranslationActivated)
		{
			DbProperty.AutomaticContentTranslation_Enabled = AutomaticContentTranslationEnabled;
			if (AutomaticContentTranslationEnabled && IsTranslationServiceCustom)
			{
				SaveTranslationSecrets(ResolveKey(), ContentTranslationServiceLocation);
			}
			else
			{
				SaveTranslationSecrets(null, null);
			}
		}
	}

	/// <summary>
	/// Languages must be non-null, or the foreach throws. Flags are written for every listed
	/// language before the translations of disabled ones are deleted.
	/// </summary>
	public void UpdateLanguages(IDbMaintenanceRepository dbMaintenanceRepository)
	{
		EnableDisableLanguages();
		RemoveTranslations(dbMaintenanceRepository);
	}

	/// <summary>
	/// Each delete runs in its own connection scope. The localization cache is rebuilt once at the
	/// end, only if at least one language was disabled. Example: three listed with one disabled
	/// gives three DELETEs and one rebuild.
	/// </summary>
	private void RemoveTranslations(IDbMaintenanceRepository dbMaintenanceRepository)
	{
		bool anyRemoved = false;
		foreach (var language in Languages)
		{
			if (!language.enabled)
			{
				anyRemoved = true;
				RemoveNewsTranslations(language.iLocaleId);
				RemoveArticleTranslations(language.iLocaleId);
				RemoveWorkbookTranslations(language.iLocaleId);
			}
		}

		if (anyRemoved)
		{
			dbMaintenanceRepository.RebuildLocalizationCache();
		}
	}

	private void RemoveNewsTranslations(int localeId)
	{
		using (var scope = ConnectionScope.Get())
		{
			scope.Connection
				.Query(
					@"
            DELETE FROM NewsLoc WHERE LocaleId = @languageId",
					new { languageId = localeId }
				);
		}
	}

	private void RemoveArticleTranslations(int localeId)
	{
		using (var scope = ConnectionScope.Get())
		{
			scope.Connection
				.Query(
					@"
            DELETE FROM ArticleLoc WHERE LocaleId = @languageId",
					new { languageId = localeId }
				);
		}
	}

	private void RemoveWorkbookTranslations(int localeId)
	{
		using (var scope = ConnectionScope.Get())
		{
			scope.Connection
				.Query(
					@"
            DELETE FROM tLocalization WHERE iLocaleId = @languageId",
					new { languageId = localeId }
				);
		}
	}

	private void EnableDisableLanguages()
	{
		foreach (var language in Languages)
		{
			EnableLanguage(language.iLocaleId, language.enabled);
		}
	}

	/// <summary>
	/// One UPDATE per language, each in a new connection scope, so N listed languages cost N round
	/// trips.
	/// </summary>
	private void EnableLanguage(int id, bool isEnabled)
	{
		using (var scope = ConnectionScope.Get())
		{
			scope.Connection
				.Query(
					@"
                UPDATE tLocale 
                SET bLocaleEnabled = @enabled
                WHERE iLocaleId = @languageId",
					new { languageId = id, enabled = isEnabled });
		}
	}

	/// <summary>
	/// Passing null for both clears the stored translation secrets.
	/// </summary>
	private void SaveTranslationSecrets(string? key, string? location)
	{
		DbProperty.AutomaticContentTranslation_Key = key;
		DbProperty.AutomaticContentTranslation_Location = location;
	}

	/// <summary>
	/// Tests a key and location by translating one string into cs. When the service is not custom
	/// and configuration holds both secrets, those configuration values are tested instead.
	/// Otherwise an empty key or location returns false before any setting changes. On success the
	/// tested key, location and enabled flag stay stored; on any exception they are cleared and the
	/// feature is disabled.
	/// </summary>
	public bool IsAutomaticTranslationFunctional(IConfiguration configuration)
	{
		var key = ResolveKey();
		var location = ContentTranslationServiceLocation;

		if (!IsTranslationServiceCustom && ContentTranslationSecretsFilledInConfig)
		{
			key = configuration["AutomaticContentTranslationKey"];
			location = configuration["AutomaticContentTranslationLocation"];
		}
		else if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(location))
		{
			return false;
		}

		// The previous limit is captured before it is overwritten, so both the success and the
		// failure path can restore it.
		var oldCharsPerDay = DbProperty.AutomaticContentTranslation_MaxCharsPerDay;
		try
		{
			DbProperty.AutomaticContentTranslation_Enabled = true;
			DbProperty.AutomaticContentTranslation_Key = key;
			DbProperty.AutomaticContentTranslation_Location = location;
			DbProperty.AutomaticContentTranslation_MaxCharsPerDay = int.MaxValue;
			Translations.Translate(new List<string> { "x" }, "cs");

			// A previous limit of int.MaxValue goes back as NULL in tProperty through
			// SetNullTranslationLimit; any other value is written back as it was, e.g. 5000
			// returns to 5000.
			if (oldCharsPerDay == int.MaxValue)
			{
				SetNullTranslationLimit();
			}
			else
			{
				DbProperty.AutomaticContentTranslation_MaxCharsPerDay = oldCharsPerDay;
			}

			return true;
		}
		catch
		{
			DbProperty.AutomaticContentTranslation_Enabled = false;
			DbProperty.AutomaticContentTranslation_Key = null;
			DbProperty.AutomaticContentTranslation_Location = null;

			if (oldCharsPerDay == int.MaxValue)
			{
				SetNullTranslationLimit();
			}
			else
			{
				DbProperty.AutomaticContentTranslation_MaxCharsPerDay = oldCharsPerDay;
			}

			return false;
		}
	}

	/// <summary>
	/// Writes NULL straight into iPropertyValue of the MaxCharsPerDay row, bypassing DbProperty.
	/// </summary>
	private void SetNullTranslationLimit()
	{
		using (var scope = ConnectionScope.Get())
		{
			scope.Connection
				.Execute(
					@"UPDATE tProperty SET iPropertyValue = NULL WHERE sProperty = 'AutomaticContentTranslation.MaxCharsPerDay'"
				);
		}
	}
}

/// <summary>
/// Holds one tLocale row as read by Get; the query aliases bLocaleEnabled to enabled so Dapper can
/// map it onto this lower-case property.
/// </summary>
public class Languages
{
	public string sLocale { get; set; }
	public int iLocaleId { get; set; }
	public bool enabled { get; set; }

	public Languages()
	{
	}

	public Languages(string name, int id, bool enabled)
	{
		this.sLocale = name;
		this.iLocaleId = id;
		this.enabled = enabled;
	}
}

/// <summary>
/// Name and id pair for a locale; the second constructor copies sLocale to name and iLocaleId to
/// id.
/// </summary>
public class SuggestLanguage
{
	public string name { get; set; }
	public int id { get; set; }

	public SuggestLanguage()
	{
	}

	public SuggestLanguage(string sLocale, int iLocaleId)
	{
		this.name = sLocale;
		this.id = iLocaleId;
	}
}

public class AddLanguageModel
{
	public int iLocaleId { get; set; }
	public string sLocale { get; set; }
	public int Rank { get; set; }
	public bool Enabled { get; set; }


	/// <summary>
	/// Finds disabled locales other than the database language whose name contains pattern,
	/// ignoring case and accents through the collation. A null or empty pattern gives '%%' and
	/// matches every such locale. Rows come back as dynamic objects with iLocaleId and sLocale.
	/// </summary>
	public static IEnumerable<object> Suggest(string pattern = "")
	{
		using (var scope = ConnectionScope.Get())
		{
			if (pattern == null)
			{
				pattern = "";
			}

			string query = @"
SELECT iLocaleId, sLocale
FROM tLocale
WHERE bLocaleEnabled = 0 AND iLocaleId NOT IN (SELECT TOP 1 intLangId FROM tblVersion) AND sLocale LIKE '%' + @pattern + '%' collate Latin1_General_CI_AI
ORDER BY sLocale";
			var result = scope.Connection.Query(query, new { pattern });
			return result;
		}
	}

	/// <summary>
	/// Searches vLang names the same way but with no enabled or database-language filter. It
	/// returns intNameLangId and txtLang under the names iLocaleId and sLocale, ordered by id.
	/// </summary>
	public static IEnumerable<object> SuggestLocale(string pattern = null)
	{
		using (var scope = ConnectionScope.Get())
		{
			if (pattern == null)
			{
				pattern = "";
			}

			var query = @"
SELECT intNameLangId iLocaleId, txtLang sLocale FROM vLang
WHERE txtLang LIKE '%' + @pattern + '%' collate Latin1_General_CI_AI
ORDER BY intNameLangId";
			var result = scope.Connection.Query(query, new { pattern });
			return result;
		}
	}

	/// <summary>
	/// Returns the tLocale name for id, or null when no row matches.
	/// </summary>
	public static string GetLanguageName(int id)
	{
		using (var scope = ConnectionScope.Get())
		{
			return scope.Connection
				.QueryFirstOrDefault<string>(@"
                SELECT sLocale FROM tLocale WHERE iLocaleId = @languageId", new { languageId = id });
		}
	}
}
