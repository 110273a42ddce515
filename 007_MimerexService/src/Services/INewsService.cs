/*
 * Asynchronously translates a news item, given by ID, into a given locale.
 */
namespace Mimerex.Service.Services;

public interface INewsService
{
  Task TranslateToLanguageAsync(int id, int localeId);
}
