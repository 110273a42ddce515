/*
 * Asynchronously translates an article, given by ID, into a language given by ID.
 */
namespace Mimerex.Service.Services;

public interface IArticleService
{
    Task TranslateToLanguageAsync(int articleId, int languageId);
}
