using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Search.Query;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service;

/// <summary>
/// The documents under a SharePoint folder, found through Microsoft Graph's search as the older
/// SharepointArticleService found them: a path: clause for the folder, documents only, pages of
/// at most 500, each document once.
/// </summary>
internal class SharePointDocumentService : ServiceBase, ISharePointDocumentService
{
    private const int MaxPageSize = 500;

    public async Task<List<DriveItem>> SearchDocumentsAsync(GraphServiceClient client, string url, CancellationToken cancellationToken)
    {
        Log.Trace("{Url}", url);
        var documents = new List<DriveItem>();
        var ids = new HashSet<string>();
        int from = 0;
        int count;
        do
        {
            List<DriveItem> page = await SearchAsync(client, url, from, MaxPageSize, cancellationToken);
            count = page.Count;
            from += count;
            documents.AddRange(page.Where(d => ids.Add(d.Id)));
        }
        while (count >= MaxPageSize);

        return documents;
    }

    /// <summary>
    /// True when the search under the URL finds a document the signed-in application may read;
    /// a refusal (401, 403) or an unknown site (404) is false.
    /// </summary>
    public async Task<bool> HasDocumentReadAccessAsync(GraphServiceClient client, string url, CancellationToken cancellationToken)
    {
        Log.Trace("{Url}", url);
        try
        {
            return (await SearchAsync(client, url, 0, 1, cancellationToken)).Count > 0;
        }
        catch (ODataError ex) when (ex.ResponseStatusCode is 401 or 403 or 404)
        {
            return false;
        }
    }

    private static async Task<List<DriveItem>> SearchAsync(GraphServiceClient client, string url, int from, int size, CancellationToken cancellationToken)
    {
        var requestBody = new QueryPostRequestBody
        {
            Requests = new List<SearchRequest>
            {
                new SearchRequest
                {
                    EntityTypes = new List<EntityType?> { EntityType.DriveItem },
                    Query = new SearchQuery
                    {
                        QueryString = "*",
                        QueryTemplate = $"{{searchTerms}} AND isDocument=true AND (path:{url})"
                    },
                    From = from,
                    Size = size
                }
            }
        };

        QueryPostResponse? response = await client.Search.Query.PostAsQueryPostResponseAsync(requestBody, cancellationToken: cancellationToken);
        // Folders come without a drive id; hits without an id can't be told apart.
        return (response?.Value ?? new List<SearchResponse>())
            .SelectMany(r => r.HitsContainers ?? new List<SearchHitsContainer>())
            .SelectMany(c => c.Hits ?? new List<SearchHit>())
            .Select(h => h.Resource as DriveItem)
            .Where(d => d?.Id != null && d.ParentReference?.DriveId != null)
            .Select(d => d!)
            .ToList();
    }
}
