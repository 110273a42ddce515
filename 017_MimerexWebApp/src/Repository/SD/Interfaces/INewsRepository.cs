/*
 * Declares async news queries: tiles by section, and text and id suggestions that return
 * RequesterSearchProviderItemsModel. Every member's CancellationToken has a default.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface INewsRepository
{
	Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, int personId, int localeId, bool translate, int top, CancellationToken cancellationToken = default);

	Task<IEnumerable<RequesterSearchProviderItemsModel>> SuggestNewsAsync(string query, int personId, int localeId, int top,
		bool mainPage, bool isTranslationsActivated, CancellationToken cancellationToken = default);

	/// <summary>
	/// Takes ids, locale and the translations flag, but no person id.
	/// </summary>
	Task<IEnumerable<RequesterSearchProviderItemsModel>> SuggestNewsByIdsAsync(IEnumerable<int> ids, int localeId, bool isTranslationsActivated, CancellationToken cancellationToken = default);

	/// <summary>
	/// Unlike SuggestNewsAsync, this takes no top parameter.
	/// </summary>
	Task<IEnumerable<RequesterSearchProviderItemsModel>> SuggestTenantNewsAsync(string query, int personId,
		int localeId, bool mainPage, bool isTranslationsActivated, CancellationToken cancellationToken = default);
}
