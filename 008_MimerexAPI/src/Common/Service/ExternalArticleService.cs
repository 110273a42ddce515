#region

using Mimerex.Global;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.AI.Exceptions.ExternalServices;
using Mimerex.API.AI.Utils;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;
using Microsoft.Kiota.Abstractions.Authentication;

#endregion

namespace Mimerex.API.Common.Service;
// The entity, not the static entry point Mimerex.API.Common.ExternalArticle of the enclosing namespace.
using ExternalArticle = Mimerex.API.Common.Model.Database.ExternalArticle;

/// <summary>
///     Service for managing external articles.
/// </summary>
internal class ExternalArticleService(IVectorService vectorService, IAzureAISearchService azureAISearchService,
    IExternalArticleRepository externalArticleRepository, IMSEntraTenantService entraTenantService,
    ISectionRepository sectionRepository, IPropertyRepository propertyRepository, IAssistantSettingsRepository settingsRepository,
    IAIAssistantUsageService aiAssistantUsageService, IHttpClientFactory httpClientFactory) : ServiceBase, IExternalArticleService
{
    #region Fields

    private IVectorService _vectorService = vectorService;
    private IAzureAISearchService _azureAISearchService = azureAISearchService;
    private IExternalArticleRepository _externalArticleRepository = externalArticleRepository;
    private IMSEntraTenantService _entraTenantService = entraTenantService;
    private ISectionRepository _sectionRepository = sectionRepository;
    private IPropertyRepository _propertyRepository = propertyRepository;
    private IAssistantSettingsRepository _settingsRepository = settingsRepository;
    private IAIAssistantUsageService _aiAssistantUsageService = aiAssistantUsageService;
    private IHttpClientFactory _httpClientFactory = httpClientFactory;
    private string _rootFolderUrl = string.Empty;
    private double? _similarityThreshold;
    #endregion

    #region Properties

    /// <summary>
    /// The value is read lazily from the settings on first use and then kept for the life of this
    /// instance.
    /// </summary>
    private double SimilarityThreshold => _similarityThreshold ??= _settingsRepository.Get().SimilarKnowledges.SearchSimilarity;

    #endregion

    #region Methods

    /// <summary>
    ///     Retrieves an external article by its unique identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the external article.</param>
    public ExternalArticle Get(int id) => _externalArticleRepository.Get(id);

    /// <summary>
    ///     Retrieves all external articles.
    /// </summary>
    public IEnumerable<ExternalArticle> GetAll() => _externalArticleRepository.GetAll();

    /// <summary>
    ///     Creates a new external article in the database.
    /// </summary>
    /// <param name="article">The external article object to be created.</param>
    public int Create(ExternalArticle article) => _externalArticleRepository.Create(article);

    /// <summary>
    ///     Updates an existing external article in the database.
    /// </summary>
    /// <param name="article">The external article object to be updated.</param>
    public void Update(ExternalArticle article) => _externalArticleRepository.Update(article);

    /// <summary>
    ///     Updates a collection of chunks (fragments of text) for a specific external article based on its unique identifier.
    /// </summary>
    /// <param name="articleId">The unique identifier of the external article whose text chunks need to be updated.</param>
    /// <param name="chunks">The collection of text chunks to update for the specified external article.</param>
    /// <param name="cancellationToken">Cancellation token to cancel the operation if needed.</param>
    public async Task UpdateChunksAsync(int articleId, IEnumerable<string> chunks, CancellationToken cancellationToken = default)
    {
        Log.Trace("Updating chunks for article {ArticleId}", articleId);
        // Old chunks are removed before the new ones are inserted, so an article never keeps stale
        // chunks next to fresh ones.
        _externalArticleRepository.DeleteChunks(articleId);
        await _vectorService.InsertChunksAsync(AzureAISearchEntityType.ExternalArticleChunk, articleId, chunks, cancellationToken: cancellationToken);
    }

    /// <summary>
    ///     Reindexes the external article chunks with a new embedding model and calculates their embeddings.
    /// </summary>
    /// <param name="prevModelId">The identifier of the previous model.</param>
    /// <param name="newModelId">The identifier of the new model to use for reindexing.</param>
    /// <param name="maxCount">The maximum number of external article chunks to process.</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <returns>True if there are more items and process should be continued, otherwise false.</returns>
    public async Task<bool> ReindexChunksAsync(int prevModelId, int newModelId, int maxCount, CancellationToken cancellationToken = default)
    {
        // The check runs before any work is done, so a day that is over its limit re-embeds
        // nothing and throws.
        if (_aiAssistantUsageService.IsDailyEmbeddingLimitExceeded())
        {
            throw new EmbeddingTokensLimitExceededException();
        }

        // Chunks are fetched one time and grouped by article. maxCount limits the number of
        // articles, not the number of chunks, in each call.
        var chunks = await _externalArticleRepository.GetChunksToReindexAsync(prevModelId, newModelId, cancellationToken);
        var chunksByArticle = chunks.GroupBy(c => c.ExternalArticleId);
        var articleCount = chunksByArticle.Count();
        var count = 0;
        foreach (var group in chunksByArticle)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            var articleId = group.Key;
            // Chunks are re-inserted in ChunkId order so the article text keeps its original order
            // under the new model.
            var orderedContent = group.OrderBy(c => c.ChunkId).Select(c => c.Content);
            await _vectorService.InsertChunksAsync(AzureAISearchEntityType.ExternalArticleChunk, articleId, orderedContent, null, newModelId, cancellationToken);
            count++;
            if (count >= maxCount)
            {
                break;
            }
        }
        // True means some articles were left out by maxCount or by cancellation, and the caller
        // should call again. For example, 7 articles with maxCount 5 returns true after 5.
        return count < articleCount;
    }

    /// <summary>
    ///     Deletes the specified external article from the database.
    /// </summary>
    /// <param name="article">The external article to be deleted.</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    public async Task DeleteAsync(ExternalArticle article, CancellationToken cancellationToken = default)
    {
        Log.Trace("Deleting article {ArticleId}", article.Id);
        // Index entries are removed only when the search service is reachable. The database record
        // is deleted either way.
        if (_azureAISearchService.IsAvailable())
        {
            var entities = await _azureAISearchService.GetEntitiesByTypeAndId(AzureAISearchEntityType.ExternalArticleChunk, article.Id, cancellationToken: cancellationToken);
            if (entities is not null && entities.Any())
            {
                await _azureAISearchService.DeleteEntitiesAsync(entities, cancellationToken);
            }
        }
        _externalArticleRepository.Delete(article);
    }

    /// <summary>
    ///     Searches for external articles that match the specified search settings.
    /// </summary>
    /// <param name="settings">Parameters and filters for searching external articles, including search text, language, pagination, etc.</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    public async Task<IEnumerable<ExternalArticleModel>> SearchAsync(ArticleSearchSetting settings, CancellationToken cancellationToken = default)
    {
        Log.Trace("Searching external articles with settings: {Settings}", settings);
        // The root url is kept in a field because FindDocuments reads it to build the path
        // clauses. It has to be set before either search path runs.
        _rootFolderUrl = _propertyRepository.KnowledgeBase_Sharepoint_Path.Value;
        // With no authentication or no configured root folder neither search can run, so the
        // result is empty rather than an error.
        if (_sectionRepository == null || settings.AuthenticationProvider == null || string.IsNullOrEmpty(_rootFolderUrl))
        {
            return [];
        }
        if (settings.IsSemanticSearch)
        {
            return await GetSimilarArticles(settings, cancellationToken);
        }

        var folders = _sectionRepository.GetSharepointFolders(settings.PersonId, settings.SectionId, settings.IncludeSubordinate);

        var searchText = settings.SearchText ?? string.Empty;
        var topCount = settings.TopCount;
        var searchInRoot = settings.SearchInRoot;
        var folderDocsTask = folders.Any()
            ? FindDocuments(settings.AuthenticationProvider, searchText, topCount, folders, cancellationToken)
            : Task.FromResult(new List<SearchHit>());
        var rootDocsTask = settings.SearchInRoot
            ? FindDocuments(settings.AuthenticationProvider, searchText, topCount, null, cancellationToken)
            : Task.FromResult(new List<SearchHit>());
        // Both searches run at the same time. A search that is not needed is a finished empty
        // task, so the awaits below never block on it.
        await Task.WhenAll(folderDocsTask, rootDocsTask);

        var documents = await folderDocsTask;
        // Root hits only fill the places the folder hits left open. When topCount is 0 there is no
        // limit and every new root hit is added.
        if (searchInRoot && (topCount == 0 || documents.Count < topCount))
        {
            // A document inside an assigned folder also sits under the root path, so ids already
            // found in the folders are skipped to avoid listing it twice.
            var driveItemIds = documents.Select(item => item.Resource!.Id).ToHashSet();
            var rootDocs = await rootDocsTask;
            foreach (var doc in rootDocs)
            {
                if (!driveItemIds.Contains(doc.Resource!.Id))
                {
                    documents.Add(doc);
                    if (topCount != 0 && documents.Count >= topCount)
                    {
                        break;
                    }
                }
            }
        }
        return documents.Select(
            document =>
            {
                var driveItem = (document.Resource as DriveItem)!;
                var foundArticle = new ExternalArticleModel
                {
                    Id = driveItem.Id!,
                    Name = Path.GetFileNameWithoutExtension(driveItem!.Name!),
                    Icon = driveItem.File?.MimeType,
                    Annotation = document.Summary.Replace("<ddd/>", string.Empty),
                    Url = driveItem!.WebUrl + "?web=1",
                    Modified = driveItem!.LastModifiedDateTime is { } date ? date.UtcDateTime : DateTime.MinValue
                };
                return foundArticle;
            });
    }

    /// <summary>
    /// Finds documents in the authenticated user's SharePoint drive using Microsoft Search API.
    /// </summary>
    /// <param name="authenticationProvider">The provider used to authenticate the Microsoft Graph requests.</param>
    /// <param name="searchText">The text to search for in document names and content.</param>
    /// <param name="topCount">The maximum number of results to return. Use 0 for no explicit limit (API will return maximum allowed).</param>
    /// <param name="folders">The folder paths to search within (e.g. "Shared Documents", "Projects/Phase1"). These will be combined with the root folder.</param>
    /// <param name="cancellationToken">Cancellation token to cancel the asynchronous operation. Automatically handles pagination.</param>
    /// <returns>A list of search hit results containing matching documents.</returns>
    private async Task<List<SearchHit>> FindDocuments(IAuthenticationProvider authenticationProvider, string searchText, int topCount, IEnumerable<string>? folders = null, CancellationToken cancellationToken = default)
    {
        // The template wraps the user terms, limits hits to documents, and ORs together one path
        // clause per folder. Two folders give "{searchTerms} AND isDocument=true AND (path:root/a
        // OR path:root/b)".
        var queryTemplate = "{searchTerms} AND isDocument=true AND (";
        if (string.IsNullOrWhiteSpace(searchText))
        {
            // A blank query would leave nothing for the template to match on, so "*" is used to
            // match every document under the paths.
            searchText = "*";
        }
        // A null folder list stands for the root search. One empty folder combines with the root
        // url to give a single path clause covering the whole root folder.
        folders ??= [string.Empty];
        var separator = string.Empty;
        foreach (var folder in folders)
        {
            var fullPath = StringLib.CombineUrl(_rootFolderUrl, folder);
            queryTemplate += $"{separator}path:{fullPath}";
            separator = " OR ";
        }
        queryTemplate += ")";
        const int maxPageSize = 500;
        var from = 0;
        // size is clamped to 1..500. For example, topCount 0 gives pages of 500, topCount 1200
        // gives pages of 500 until from reaches 1200, and topCount 20 gives a single page of 20.
        var size = topCount;
        if (size <= 0)
        {
            size = maxPageSize;
        }
        if (size > maxPageSize)
        {
            size = maxPageSize;
        }
        var foundItems = new List<SearchHit>();
        var itemIds = new HashSet<string>();

        using var httpClient = _httpClientFactory.CreateClient();
        using var client = new Microsoft.Graph.GraphServiceClient(httpClient, authenticationProvider);
        int resultCount;
        do
        {
            var requestBody = new QueryPostRequestBody
            {
                Requests =
                [
                    new()
                    {
                        EntityTypes = [EntityType.DriveItem],
                        Query = new SearchQuery { QueryString = searchText, QueryTemplate = queryTemplate },
                        From = from,
                        Size = size > 0 ? size : null
                    }
                ]
            };
            resultCount = 0;
            foreach (var document in await GetDocuments(client, requestBody, cancellationToken))
            {
                if (!itemIds.Contains(document.Resource!.Id!))
                {
                    foundItems.Add(document);
                    itemIds.Add(document.Resource.Id!);
                }
                resultCount++;
            }
            from += resultCount;
        } while ((resultCount >= size) && ((topCount == 0) || (from < topCount)));
        return foundItems;
    }

    /// <summary>
    /// Helper method to execute Microsoft Graph Search query and extract document items.
    /// Filters results to only include drive items with valid drive ID and item ID.
    /// </summary>
    private async Task<List<SearchHit>> GetDocuments(Microsoft.Graph.GraphServiceClient client, QueryPostRequestBody requestBody, CancellationToken cancellationToken)
    {
        var drivesResponse = await client.Search.Query.PostAsQueryPostResponseAsync(requestBody, cancellationToken: cancellationToken);
        var documents = new List<SearchHit>();
        if (drivesResponse?.Value != null)
        {
            foreach (var searchResponse in drivesResponse.Value)
            {
                if (searchResponse.HitsContainers != null)
                {
                    foreach (var container in searchResponse.HitsContainers)
                    {
                        if (container.Hits != null)
                        {
                            foreach (var hit in container.Hits)
                            {
                                // Hits without a drive id or an item id are dropped, because later
                                // steps rely on Resource.Id to remove duplicates and to build the
                                // result.
                                if (hit.Resource is DriveItem driveItem &&
                                    driveItem.ParentReference?.DriveId != null && driveItem?.Id != null)
                                {
                                    documents.Add(hit);
                                }
                            }
                        }
                    }
                }
            }
        }
        return documents;
    }

    private async Task<IEnumerable<ExternalArticleModel>> GetSimilarArticles(ArticleSearchSetting settings,  CancellationToken cancellationToken)
    {
        var articles = await SemanticSearchAsync(settings, cancellationToken);
        if (!articles.Any())
        {
            return [];
        }
        using var httpClient = _httpClientFactory.CreateClient();
        using var client = new Microsoft.Graph.GraphServiceClient(httpClient, settings.AuthenticationProvider);
        var foundArticles = new List<ExternalArticleModel>();
        foreach (var article in articles)
        {
            // FileId is expected to have the form "driveId,itemId". Any other shape is skipped
            // without a message.
            var fileIdParts = article.FileId.Split(',');
            if (fileIdParts.Length == 2)
            {
                var driveId = fileIdParts[0];
                var itemId = fileIdParts[1];
                try
                {
                    // Any failure to fetch a single item skips just that article, so the rest of
                    // the results are still returned.
                    var driveItem = await client.Drives[driveId].Items[itemId].GetAsync(cancellationToken: cancellationToken);
                    if (driveItem != null)
                    {
                        foundArticles.Add(new ExternalArticleModel
                        {
                            Id = driveItem.Id!,
                            Name = Path.GetFileNameWithoutExtension(driveItem!.Name!),
                            Icon = driveItem.File?.MimeType,
                            Annotation = driveItem.Description,
                            Text = string.Join("\n", article.Chunks.Select(c => c.Content)),
                            Url = driveItem!.WebUrl + "?web=1",
                            Modified = driveItem!.LastModifiedDateTime is { } date ? date.UtcDateTime : DateTime.MinValue
                        });
                        // The loop stops once TopCount items have been found. A TopCount of 0 or
                        // less means there is no limit here.
                        if ((settings.TopCount > 0) && (foundArticles.Count >= settings.TopCount))
                        {
                            break;
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
        }
        return foundArticles;
    }

    private async Task<IEnumerable<ExternalArticleSearchResult>> SemanticSearchAsync(ArticleSearchSetting settings, CancellationToken cancellationToken = default)
    {
        var query = settings.SearchText ?? string.Empty;
        if (string.IsNullOrWhiteSpace(query) || !_entraTenantService.IsFeatureEnabled(MSEntraTenant.Feature.KnowledgeBaseSharepointIndex))
        {
            return [];
        }
        var top = settings.TopCount;
        // Semantic search needs a positive result count, so 10 is used when none is given.
        if (top <= 0)
        {
            top = 10;
        }
        // A similarity given per request takes priority over the stored setting. The stored
        // setting is read once per service instance and then cached.
        var similarityPercent = settings.SimilarityPercent ?? SimilarityThreshold;
        var (vector, _) = _vectorService.GetEmbedding(query, "ExternalArticleChunk.Search");
        if (_azureAISearchService.IsAvailable())
        {
            return await AzureAISearchAsync(top, similarityPercent, vector, cancellationToken);
        }
        // Without Azure AI Search, the search falls back to vector search in the database, but
        // only if the database supports it. Otherwise no results are returned.
        if (!_azureAISearchService.IsDbSemanticSearchAvailable())
        {
            return [];
        }
        // The repository filters by distance, so the similarity percent is converted into a
        // distance limit before the call.
        var minMatch = Similarity.GetDistance(similarityPercent);
        return await _externalArticleRepository.SemanticSearchAsync(vector, top, minMatch, cancellationToken);
    }

    private async Task<IEnumerable<ExternalArticleSearchResult>> AzureAISearchAsync(int top, double similarityPercent, float[] vector,  CancellationToken cancellationToken)
    {
        var entitySetting = new AzureAISearchEntitySetting
        {
            EntityType = AzureAISearchEntityType.ExternalArticleChunk,
            Top = top,
            SimilarityPercent = similarityPercent,
            Vector = vector,
        };
        var searchResults = await _azureAISearchService.SearchAsync(entitySetting, cancellationToken);
        // Chunks are grouped by article so each article yields one result that holds all of its
        // matched chunks.
        var chunkIds = searchResults.GroupBy(e => e.Document.EntityId).Select(g =>
        {
            var foundId = g.First().Document.EntityId;
            var result = new ExternalArticleSearchResult { Id = foundId };
            foreach (var chunk in g)
            {
                // Search similarity is a percentage and is turned into a cosine distance. For
                // example, 85 becomes 1 - 0.85 = 0.15, so a lower distance means a closer match.
                result.Chunks.Add(new ExternalArticleChunkResult { ExternalArticleId = foundId, ChunkId = chunk.Document.ChunkId, CosineDistance = 1 - ((float)chunk.Similarity * 0.01f) });
            }
            if (result.Chunks.Count > 0)
            {
                // MinCosineDistance holds the best-matching chunk of the article and serves as the
                // article's overall score.
                result.MinCosineDistance = result.Chunks.Min(c => c.CosineDistance);
            }
            return result;
        });
        return await _externalArticleRepository.GetContentAsync(chunkIds, cancellationToken);
    }

    #endregion
}
