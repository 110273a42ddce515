/*
 * Forwards language detection and phrase translation unchanged to the common translations service
 * and returns its results as they are.
 */
using Mimerex.API.Common.Service;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation;

public class TranslationService : ServiceBase, ITranslationService
{
    /// <summary>
    /// The wrapped translations service; both public methods call straight into it.
    /// </summary>
    private API.Common.Service.ITranslationsService vi;

    public TranslationService(ILogger<TranslationService> logger, API.Common.Service.ITranslationsService translationsService) : base(logger)
    {
        this.vi = translationsService;
    }

    public int DetectLanguage(string text)
    {
        return vi.DetectLanguage(text);
    }

    public async Task<List<string>> TranslateAsync(List<string> phrases, string languageAbbr)
    {
        var result = await this.vi.TranslateAsync(phrases, languageAbbr);
        return result;
    }
}
