using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points for languages; calls resolve ILocalizationService through ActionInvoker.
/// </summary>
public static class Locale
{
    /// <summary>The database's own language (tDb.iDbLocaleId).</summary>
    public static int GetDatabaseLocaleId()
    {
        return ActionInvoker<ILocalizationService>.InvokeAction(service => service.GetDbLocaleId());
    }

    public static IEnumerable<Model.LanguageNameModel> GetEnabledLanguageNames()
    {
        return ActionInvoker<ILocalizationService>.InvokeAction(service => service.GeEnabledLanguagesWithNames());
    }

    public static IEnumerable<tLocale> GetSupportedLanguages(bool onlyEnabled = false)
    {
        return ActionInvoker<ILocalizationService>.InvokeAction(service => service.GetSupportedLanguages(onlyEnabled));
    }

    /// <summary>Marks a stored text as changed so its translations get updated; the settings tables hold one row (id 1).</summary>
    public static void MarkNeedUpdate(string table, string attribute, int recordId = 1)
    {
        ActionInvoker<ILocalizationService>.InvokeAction(service => service.MarkNeedUpdate(table, attribute, recordId));
    }
}
