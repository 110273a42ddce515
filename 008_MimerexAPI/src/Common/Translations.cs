using System.Collections.Generic;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points for the automatic content translation; calls resolve ITranslationsService
/// through ActionInvoker.
/// </summary>
public static class Translations
{
    public static List<string> Translate(List<string> phrases, string toLanguage)
    {
        return ActionInvoker<ITranslationsService>.InvokeAction(service => service.Translate(phrases, toLanguage));
    }

    /// <summary>The locale id of the text's language.</summary>
    public static int DetectLanguage(string text)
    {
        return ActionInvoker<ITranslationsService>.InvokeAction(service => service.DetectLanguage(text));
    }

    /// <summary>True when the translation module is activated and translation is switched on.</summary>
    public static bool IsEnabled()
    {
        return ActionInvoker<ITranslationsService>.InvokeAction(service => service.IsTranslationAllowed(true));
    }
}
