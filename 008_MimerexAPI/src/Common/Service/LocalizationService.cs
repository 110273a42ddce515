using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Resources;
using Mimerex.Context.DB;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    /// <summary>
    /// Validates and stores translations and resolves database languages with short-lived caching.
    /// </summary>
    internal class LocalizationService : ServiceBase, ILocalizationService
    {
        private readonly ILocalizationRepository localizationRepository;
        private readonly IDbRepository dbRepository;

        public LocalizationService(ILocalizationRepository localizationRepository, IDbRepository dbRepository)
        {
            this.localizationRepository = localizationRepository;
            this.dbRepository = dbRepository;
        }

        /// <summary>
        /// Inserts new entry in tLocalization table
        /// </summary>
        /// <param name="localization">Localization</param>
        /// <param name="silentCheck">If true, do not throw exceptions. (ex. Please translate procedures will not work otherwise)</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void InsertRecord(tLocalization localization, bool silentCheck = false)
        {
            if (localization == null || String.IsNullOrEmpty(localization.mLocalization))
            {
                if (silentCheck)
                {
                    return;
                }
                throw new System.ArgumentException("localization is NULL or translation is not provided.");
            }

            // Locale 0 counts as missing. The active list is cached, so a language enabled within
            // the last 5 minutes may be reported as inactive.
            if (localization.iLocaleId == 0 || !GetDbActiveLanguages().Contains(localization.iLocaleId))
            {
                if (silentCheck)
                {
                    return;
                }
                throw new System.ArgumentException($"Localization {localization.mLocalization} with ID {localization.iLocaleId} is a language, that is not active in the targeted database.");
            }

            // Do not save translations for the main DB language
            if (localization.iLocaleId == GetDbLocaleId())
            {
                return;
            }

            localizationRepository.Insert(localization);
        }

        /// <summary>
        /// Returns array of int with indexes of active languages in target DB
        /// </summary>
        public IEnumerable<int> GetDbActiveLanguages()
        {
            Log.Debug($"{nameof(GetDbActiveLanguages)}");

            // Cache the value to prevent repeated database query for the same data
            const int cacheMinuteDuration = 5;

            // The cache key must differ from every other cached item; DbLocaleId_cache is shared
            // by the sync and async locale getters.
            return Utils.CacheUtil.GetOrCreateCachedItem("DbActiveLanguages_cache", () => localizationRepository.ActiveLanguages(), cacheMinuteDuration);
        }

        /// <summary>
        /// Returns DB locale ID
        /// </summary>
        public int GetDbLocaleId()
        {
            Log.Debug($"{nameof(GetDbLocaleId)}");

            // Cache the value to prevent repeated database query for the same data
            const int cacheMinuteDuration = 5;

            return Utils.CacheUtil.GetOrCreateCachedItem("DbLocaleId_cache", () => dbRepository.GetInfo().iDbLocaleId, cacheMinuteDuration);
        }

        /// <summary>
        /// Deletes every translation of the service's description field name (tHdSection,
        /// DescriptionFieldName).
        /// </summary>
        public Task RemoveDescriptionFieldLocalizationForServiceAsync(int sectionId, CancellationToken cancellationToken)
        {
            return localizationRepository.RemoveLocalizationAsync(nameof(tHdSection), nameof(tHdSection.DescriptionFieldName), sectionId, cancellationToken);
        }

        /// <summary>
        /// Returns DB locale ID
        /// </summary>
        public async Task<int> GetDbLocaleIdAsync(CancellationToken cancellationToken)
        {
            Log.Debug($"{nameof(GetDbLocaleIdAsync)}");

            // Cache the value to prevent repeated database query for the same data
            const int cacheMinuteDuration = 5;

            // Same key as GetDbLocaleId, so either method can fill the value the other reads.
            return await Utils.CacheUtil.GetOrCreateCachedItemAsync("DbLocaleId_cache", async () => {
                var dbInfo = await dbRepository.GetInfoAsync(cancellationToken);
                return dbInfo.iDbLocaleId;
            }, cacheMinuteDuration);
        }

        /// <summary>
        /// Marks entry in tLocalization as needed for translation
        /// </summary>
        /// <param name="table">Table name</param>
        /// <param name="attribute">Column name</param>
        /// <param name="recordId">Record ID in table, must not be zero or negative</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void MarkNeedUpdate(string table, string attribute, int recordId)
        {
            Log.Trace("{Table} {Attribute} {RecordId}", table, attribute, recordId);

            if (recordId <= 0)
            {
                throw new ArgumentException("recordId must be a positive number.", nameof(recordId));
            }

            localizationRepository.MarkNeedUpdate(table, attribute, recordId);
        }

        /// <summary>
        /// Returns array of enabled languages
        /// </summary>
        public IEnumerable<LanguageModel> GetEnabledLanguages()
        {
            return localizationRepository.GetEnabledLanguages();
        }

        public IEnumerable<LanguageNameModel> GeEnabledLanguagesWithNames()
        {
            return localizationRepository.GetEnabledLocaleName();
        }

        /// <summary>
        /// Returns supported languages
        /// </summary>
        public IEnumerable<tLocale> GetSupportedLanguages(bool onlyEnabled = false)
        {
            Log.Trace("{OnlyEnabled}", onlyEnabled);

            // Separate keys per flag keep the enabled-only list from being returned for a request
            // for all languages.
            return onlyEnabled
                ? Utils.CacheUtil.GetOrCreateCachedItem("SupportedEnabledLanguages_cache", () => localizationRepository.GetSupportedLanguages(onlyEnabled), TimeSpan.FromHours(1))
                : Utils.CacheUtil.GetOrCreateCachedItem("SupportedAllLanguages_cache", () => localizationRepository.GetSupportedLanguages(onlyEnabled), TimeSpan.FromHours(1));
        }

        /// <summary>
        /// Returns translated text
        /// </summary>
        public string GetResourceLocalization(string resourceName, int localeId)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new System.ArgumentException("Resource name must be provided.", nameof(resourceName));
            }
            if (localeId == 0)
            {
                throw new System.ArgumentException("Locale ID must be provided.", nameof(localeId));
            }

            // localeId is read as a Windows LCID; an unknown one makes GetCultureInfo throw
            // CultureNotFoundException.
            return Localization.ResourceManager.GetString(resourceName, CultureInfo.GetCultureInfo(localeId));
        }
    }
}
