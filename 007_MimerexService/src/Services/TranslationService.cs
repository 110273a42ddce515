/*
 * Passes language detection and phrase translation straight to the injected API translation
 * service, adding no logic of its own.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Translations;
using ITranslationsService = Mimerex.API.Common.Service.Interfaces.ITranslationsService;

namespace Mimerex.Service.Services
{
    /// <summary>
    /// Translation service for working with instance of MimerexApi translation service.
    /// </summary>
    public class TranslationService : ServiceBase, ITranslationService
    {
        /// <summary>
        /// It is set only in the constructor, and both methods below forward to it.
        /// </summary>
        private ITranslationsService translationsService;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TranslationService(ILogger<TranslationService> logger,
            ITranslationsService translationsService) : base(logger)
        {
            this.translationsService = translationsService;
        }

        /// <inheritdoc/>
        public int DetectLanguage(string text)
        {
            // The int result is returned exactly as the API service gives it, with no mapping
            // here.
            return translationsService.DetectLanguage(text);
        }

        /// <inheritdoc/>
        public async Task<List<string>> TranslateAsync(List<string> phrases, string languageAbbr)
        {
            // The result is awaited and returned unchanged, so the list keeps whatever order and
            // count the API service produces.
            List<string> translatedText = await translationsService.TranslateAsync(phrases, languageAbbr);
            return translatedText;
        }
    }
}
