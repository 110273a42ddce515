using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ITranslationService
    {
        /// <summary>
        /// Detects the language of the given text.
        /// </summary>
        /// <returns>The language id.</returns>
        int DetectLanguage(string text);
        /// <summary>
        /// Returns the phrases translated into languageAbbr, one for each input phrase.
        /// </summary>
        Task<List<string>> TranslateAsync(List<string> phrases, string languageAbbr);
    }
}
