/*
 * Detects the language of a text as an int id and translates lists of phrases into a target
 * language, synchronously or asynchronously.
 */
namespace Mimerex.API.Common.Service.Interfaces;

public interface ITranslationsService
{
    int DetectLanguage(string text);
    List<string> Translate(List<string> phrases, string toLanguage);
    bool IsTranslationAllowed(bool skipException);
    Task<List<string>> TranslateAsync(List<string> phrases, string toLanguage);
}
