/*
 * Declares knowledge-base article access: reads by id and by id list, a check of whether a whole
 * article is translated, a locale update, and tile and suggestion queries. These queries return
 * BaseTileModel or KnowledgeSearchTileModel.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IKnowledgeBaseRepository
{
	tArticle GetById(int id);
	/// <summary>
	/// v1 and v2 are both plain ints placed around a boolean, so swapping them still compiles. The
	/// argument order must match the parameter list exactly.
	/// </summary>
	Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, int currentPersonId, int v1, bool automaticContentTranslation_Enabled, int v2, CancellationToken cancellationToken);
	
	Task<IEnumerable<KnowledgeSearchTileModel>> SuggestArticlesAsync(string query, int top, bool mainPage, bool isFTSEnabled, int personId, int localeId, CancellationToken cancellationToken = default);
	bool IsWholeArticleTranslated(int id, int localeId);
	void UpdateLocaleId(int id, int localeId);
	Task<IEnumerable<KnowledgeSearchTileModel>> SuggestArticlesByIdsAsync(IEnumerable<int> ids, int localeId, CancellationToken cancellationToken = default);
	/// <summary>
	/// This is the only synchronous search. It takes a float[] vector, similar article ids as one
	/// string and a double similarity percentage, and it returns a List rather than an IEnumerable.
	/// </summary>
	List<BaseTileModel> GetArticles(string expression, int personId, bool subordinateServices, int? sectionId, bool ftsEnabled, int localeId, bool translate, float[] vector, string similarArticleIds, double similarityPercent);

	IEnumerable<tArticle> GetByIds(IEnumerable<int> ids);

	Task<int> GetKnowledgeCountForSpecificServiceAsync(int serviceId, int personId, CancellationToken cancellationToken);
}
