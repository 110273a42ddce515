/*
 * Searches SharePoint documents through Microsoft Graph search and turns the hits into article
 * models. GetArticlesAsync first searches the folders the section repository returns for the
 * person and section. When asked, it also searches the configured root folder and appends hits not
 * already found. FindDocuments builds a query template that limits results to documents under the
 * given paths and pages through the results. GetDocuments flattens each Graph response into
 * drive-item hits, skipping folders and items without an id. A topCount of zero means no limit.
 */
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Repository;
using Mimerex.Global;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service;

public class SharepointArticleService : IExternalArticleService
{
	private readonly IAuthenticationProvider _authenticationProvider;
	private readonly ISectionRepository _sectionRepository;
	private readonly string _rootFolderUrl;

	public SharepointArticleService(IAuthenticationProvider authenticationProvider, ISectionRepository sectionRepository)
	{
		_authenticationProvider = authenticationProvider;
		_rootFolderUrl = DbProperty.KnowledgeBase_Sharepoint_Path;
		_sectionRepository = sectionRepository;
	}

	public async Task<IEnumerable<ExternalArticleModel>> GetArticlesAsync(string searchText, int personId, int? sectionId = null, bool includeSubordinate = false, bool searchInRoot = false, int topCount = 0, CancellationToken cancellationToken = default)
	{
		// Find inside section folders
		IEnumerable<string> foldersForConnectedSections = _sectionRepository.GetSharepointFolders(personId, sectionId, includeSubordinate);
		// With no linked folders, no section search runs, so the result is empty unless
		// searchInRoot is set.
		List<SearchHit> documents = foldersForConnectedSections.Any()
									? await FindDocuments(searchText, topCount, foldersForConnectedSections, cancellationToken)
									: new();

		// Find inside root folder
		if (searchInRoot)
		{
			// The root search is skipped once the section hits already fill topCount, for example
			// 10 hits with topCount 10.
			if (topCount == 0 || documents.Count < topCount)
			{
				// These are the ids already taken, so a document found both in a section folder
				// and in the root is listed only once.
				HashSet<string> driveItemIds = documents.Select(item => item.Resource.Id).ToHashSet();
				// No folders and no cancellation token are passed, so this search covers the root
				// path alone and ignores cancellation.
				IEnumerable<SearchHit> foundInRoot = await FindDocuments(searchText, topCount);
				foreach (SearchHit document in foundInRoot)
				{
					if (!driveItemIds.Contains(document.Resource.Id))
					{
						documents.Add(document);
						if (topCount != 0 && documents.Count >= topCount)
							break;
					}
				}
			}
		}

		// Create result list
		return documents.Select
		(
			document =>
			{
			// This cast holds because GetDocuments keeps only DriveItem hits.
			DriveItem driveItem = (DriveItem)document.Resource;
			// The projection is deferred, so these models are rebuilt each time the returned
			// sequence is enumerated.
			ExternalArticleModel article = new()
			{
			Name = Path.GetFileNameWithoutExtension(driveItem.Name),
			Icon = driveItem.File?.MimeType,
			Annotation = document.Summary.Replace("<ddd/>", string.Empty),
			Url = driveItem.WebUrl + "?web=1",
			Modified = driveItem.LastModifiedDateTime?.UtcDateTime ?? DateTime.MinValue
			};

			return article;
			}
		);
	}

	private async Task<List<SearchHit>> FindDocuments(string searchText, int topCount, IEnumerable<string>? folders = null, CancellationToken cancellationToken = default)
	{
		string queryTemplate = "{searchTerms} AND isDocument=true AND (";
		if (string.IsNullOrWhiteSpace(searchText))
			searchText = "*";  // fulltext search tool waits answer for a few sec if no condition are used

		// A single empty folder makes the template restrict results to the root path itself.
		folders ??= new List<string> { string.Empty };

		string separator = string.Empty;
		foreach (string folder in folders)
		{
			string folderUrl = StringLib.CombineUrl(_rootFolderUrl, folder);
			// For folders A and B, the template becomes "{searchTerms} AND isDocument=true AND
			// (path:rootA OR path:rootB)", where rootA and rootB are the root URL combined with
			// each folder.
			queryTemplate += $"{separator}path:{folderUrl}";
			separator = " OR ";
		}

		queryTemplate += ")";

		// Max allowed is 500
		const int maxPageSize = 500;
		int from = 0;
		// The page size is topCount capped at 500, or 500 when topCount is zero or negative. For
		// example, topCount 20 requests 20 hits per page.
		int size = topCount <= 0
				   ? maxPageSize
				   : topCount;
		if (size > maxPageSize)
			size = maxPageSize;

		List<SearchHit> foundItems = new();
		HashSet<string> itemIds = new();

		using GraphServiceClient client = new(_authenticationProvider);

		int resultSize;
		// Paging continues while a page comes back full and, when a limit is set, fewer than
		// topCount hits have been fetched. For example, topCount 1200 fetches pages of 500, 500
		// and 500, then stops when from reaches 1500.
		do
		{
			QueryPostRequestBody requestBody = new QueryPostRequestBody
			{
				Requests = new List<SearchRequest>
				{
					new SearchRequest
					{
						EntityTypes = new List<EntityType?> { EntityType.DriveItem },
						Query = new SearchQuery
						{
							QueryString = searchText,
							QueryTemplate = queryTemplate
						},
						From = from,
						Size = size <= 0 ? null : size,
					}
				}
			};

			List<SearchHit> response = await GetDocuments(client, requestBody, cancellationToken);
			resultSize = response.Count;
			from += resultSize;

			foreach (SearchHit searchHit in response)
			{
				// Seen ids carry across pages, so a hit repeated on a later page is kept only
				// once.
				if (!itemIds.Contains(searchHit.Resource.Id))
				{
					foundItems.Add(searchHit);
					itemIds.Add(searchHit.Resource.Id);
				}
			}

		} while (resultSize >= size && (topCount == 0 || from < topCount));

		return foundItems;
	}

	private async Task<List<SearchHit>> GetDocuments(GraphServiceClient client, QueryPostRequestBody requestBody, CancellationToken cancellationToken)
	{
		List<SearchHit> result = new();

		QueryPostResponse? searchResult = await client.Search.Query.PostAsQueryPostResponseAsync(requestBody, cancellationToken: cancellationToken);
		// A missing response yields an empty list, which ends paging in FindDocuments.
		if (searchResult?.Value == null)
			return result;

		foreach (SearchResponse responseValue in searchResult.Value)
		{
			if (responseValue.HitsContainers == null)
				continue;

			foreach (SearchHitsContainer hitContainers in responseValue.HitsContainers)
			{
				if (hitContainers.Hits == null)
					continue;

				foreach (SearchHit hit in hitContainers.Hits)
				{
					if (hit.Resource is not DriveItem driveItem)
						continue;

					// Cannot get folders, only drives => if folders, always have ParentReference.DriveId = null
					bool isFolder = driveItem.ParentReference?.DriveId == null;
					if (isFolder || driveItem?.Id == null)
						continue;

					result.Add(hit);
				}
			}
		}

		return result;
	}
}
