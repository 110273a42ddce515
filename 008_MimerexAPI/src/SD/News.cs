using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.SD;

/// <summary>
/// Static entry points for news items; each call resolves INewsService through ActionInvoker.
/// </summary>
public static class News
{
    public static void DeleteAllTranslations(int newsId)
        => ActionInvoker<INewsService>.InvokeAction(service => service.DeleteAllTranslations(newsId));

    /// <summary>Sends to the section's requesters and/or team and to the addresses listed.</summary>
    public static void Send(int newsId, bool sendToRequesters, bool sendToSectionTeam, string specificRecipients)
        => ActionInvoker<INewsService>.InvokeAction(service => service.Send(newsId, sendToRequesters, sendToSectionTeam, specificRecipients));

    public static void Send(int newsId, List<string> recipients, string newsLink)
        => ActionInvoker<INewsService>.InvokeAction(service => service.Send(newsId, recipients, newsLink));

    public static bool Translate(int newsId)
        => ActionInvoker<INewsService>.InvokeAction(service => service.Translate(newsId));

    public static bool TranslateToLanguage(int newsId, int localeId)
        => ActionInvoker<INewsService>.InvokeAction(service => service.TranslateToLanguage(newsId, localeId));
}
