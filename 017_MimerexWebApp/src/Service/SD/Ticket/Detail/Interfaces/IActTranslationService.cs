using Mimerex.WebApp.Models.SD.Act;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;

/// <summary>
/// Service for translating action log content.
/// </summary>
public interface IActTranslationService
{
    /// <summary>
    /// Translates HTML content while preserving formatting.
    /// </summary>
    /// <param name="content">HTML content to translate</param>
    /// <param name="targetLanguage">Target language code</param>
    /// <returns>Translation result</returns>
    ActTranslationResult TranslateHtml(string content, string targetLanguage);
}
