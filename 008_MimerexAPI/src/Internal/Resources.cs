/*
 * Static wrapper that looks up a localized resource string by name and locale id through
 * ActionInvoker<ILocalizationService>.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class Resources
{
    public static string GetResourceLocalization(string resourceName, int localeId)
    {
        return ActionInvoker<ILocalizationService>.InvokeAction(Service => Service.GetResourceLocalization(resourceName, localeId));
    }
}
