/*
 * Declares news storage: reads by id, section ids and section emails, documents, and localized
 * reads. It also covers per-locale translations, chunks for reindexing, and per-person read
 * checks. Only the id and chunk-reindex lookups are async.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.Translations;
using Mimerex.API.SD.Model;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Interfaces;
using News = Mimerex.API.Common.Model.Database.News;

public interface INewsRepository
{
	News Get(int newsId);
	IEnumerable<int> GetSectionIds(int newsId);
	IEnumerable<string> GetSectionRequesterEmails(IEnumerable<int> sections);
	IEnumerable<string> GetSectionTeamEmails(IEnumerable<int> sections);
	IEnumerable<tDocument> GetDocuments(int newsId);
	/// <summary>
	/// The result is nullable, and isTranslationActivated is passed along with the locale id.
	/// </summary>
	NewsTranslationModel? GetWithLocalization(int newsId, int localeId, bool isTranslationActivated);
	/// <summary>
	/// Takes a list of participant strings and a database locale id, and returns lists of strings
	/// keyed by int.
	/// </summary>
	Dictionary<int, List<string>> GetParticipantsEmailLocale(List<string> participants, int dbLocaleId);
	NewsModel GetLocalizationColumns(int id);
	void CreateTranslation(NewsModel model, int localeId);
	void DeleteAllTranslations(int newsId);
	NewsLoc? GetNewsLoc(int newsId, int localeId);
	void DeleteNewsChunks(int newsId);
	void CreateNewsChunks(IEnumerable<NewsChunk> newsChunks);
	Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterNewsIds, CancellationToken cancellationToken);
	Task<IEnumerable<NewsChunk>> GetChunksToReindexAsync(int prevModelId, int newModelId, CancellationToken cancellationToken = default);
	/// <summary>
	/// providerId is nullable while userId is required.
	/// </summary>
	bool CanUserRead(int id, int? providerId, int userId);
}
