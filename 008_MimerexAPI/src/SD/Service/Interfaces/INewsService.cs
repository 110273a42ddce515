/*
 * Declares news handling: lookup, translation both sync and async, chunk creation and reads, and a
 * read permission check. Two Send overloads take either recipient-group flags with an address
 * string, or an explicit recipient list with a link.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Service.Interfaces
{
    using News = Mimerex.API.Common.Model.Database.News;
    public interface INewsService
    {
        News GetById(int id);
        void DeleteAllTranslations(int newsId);
        void Send(int newsId, bool sendToRequesters, bool sendToSectionTeam, string specificRecipients);
        void Send(int newsId, List<string> recipients, string newsLink);
        bool Translate(int newsId);
        bool TranslateToLanguage(int newsId, int localeId);
        Task<bool> TranslateToLanguageAsync(int newsId, int localeId);
        IEnumerable<NewsChunk> CreateNewsChunks(int newsId);
        IEnumerable<string> GetNewsChunks(int newsId);
        bool CanUserRead(int id, int? providerId, int userId);
    }
}
