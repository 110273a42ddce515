/*
 * Emits a script that puts every string of the localization resources for the current UI culture
 * on window.Localization and that culture's two-letter code on window.Culture. Browsers may cache
 * the script for a day (86400 seconds).
 */
using System.Collections;
using System.Globalization;
using Mimerex.WebApp.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Localization = Mimerex.WebApp.Resources.Localization;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Controllers.Common
{
    [ResponseCache(Location =  ResponseCacheLocation.Client, Duration = 86400)]
    [AllowAnonymous]
    public class CultureController : Controller
    {
        /// <summary>
        /// Returns localization JS for Client Culture
        /// </summary>
        public ActionResult Language()
        {
            string language = Localization.Language;

            // A resource set that is not already loaded is not created, but parent cultures are
            // tried; when no set is found the script carries an empty object.
            System.Resources.ResourceSet resourceSet = Localization.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, false, true);
            var localizations = resourceSet == null ? new Dictionary<string, string>() : resourceSet.Cast<DictionaryEntry>().ToDictionary(entry => entry.Key.ToString() ?? string.Empty,
                entry => entry.Value?.ToString() ?? string.Empty);

            string jsonString = JsonConvert.SerializeObject(localizations);

            string script = $"window.Localization = {jsonString}; window.Culture = '{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}';";

            return new JavaScriptResult(script);
        }
    }
}
