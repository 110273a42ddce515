/*
 * Handles languages and localized texts. It lists enabled languages, with or without names, and
 * supported locales, optionally only the enabled ones. It reads the database locale id
 * synchronously or asynchronously and resolves a resource name for a locale id. It also inserts
 * tLocalization records, marks a table attribute of a record as needing an update, and removes
 * description-field localization for a service section.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ILocalizationService
{
    IEnumerable<LanguageNameModel> GeEnabledLanguagesWithNames();
    int GetDbLocaleId();
    Task<int> GetDbLocaleIdAsync(CancellationToken cancellationToken);
    IEnumerable<LanguageModel> GetEnabledLanguages();
    void InsertRecord(tLocalization localization, bool silentCheck = false);
    void MarkNeedUpdate(string table, string attribute, int recordId);
    IEnumerable<tLocale> GetSupportedLanguages(bool onlyEnabled = false);
    string GetResourceLocalization(string resourceName, int localeId);
    Task RemoveDescriptionFieldLocalizationForServiceAsync(int sectionId, CancellationToken cancellationToken);
}
