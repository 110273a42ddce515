/*
 * Serves knowledge-base articles to the REST layer: listing with optional semantic search, reading
 * one article after a permission check, and creating an article through the core article service.
 * Listing asks the AI assistant for articles similar to the semantic search text and passes their
 * ids to the repository with the OData parameters. Creation reads the new article back through the
 * same permission-checked read path.
 */
using Mimerex.API.AI;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Model;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.SD.Interfaces;


namespace Mimerex.RestApi.Services.SD;

public class KnowledgeBaseService : BaseService, IKnowledgeBaseService
{
    private readonly IKnowledgeBaseRepository knowledgeBaseRepository;
    private readonly Mimerex.API.SD.Service.Interfaces.IArticleService apiArticleService;

    public KnowledgeBaseService(IKnowledgeBaseRepository knowledgeBaseRepository,
                                Mimerex.API.SD.Service.Interfaces.IArticleService apiArticleService)
    {
        this.knowledgeBaseRepository = knowledgeBaseRepository;
        this.apiArticleService = apiArticleService;
    }

    public async Task<IEnumerable<QueryResult<KnowledgeBaseArticle>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
    {
        // Without semantic search text the repository gets an empty id list.
        IEnumerable<int> similarIds = Array.Empty<int>();

        var semanticSearchText = queryParams.SemanticSearch;
        if (!string.IsNullOrEmpty(semanticSearchText))
        {
            var similarEntities = await Assistant.GetSimilarArticlesAsync(semanticSearchText, PersonPrincipal.CurrentPersonId, cancellationToken: cancellationToken);
            // Select is deferred, so the ids are enumerated only when the repository reads them.
            similarIds = similarEntities.Select(a => a.EntityId);
        }
        
        var result = await knowledgeBaseRepository.GetByParamsAsync(queryParams, similarIds, cancellationToken);

        return result;
    }

    public async Task<KnowledgeBaseArticle> GetByIdAsync(int articleId, CancellationToken cancellationToken)
    {
        // Permission is checked before the article is loaded, so for an unknown id the exception
        // depends on what CanReadKnowledge returns.
        if (!CanReadKnowledge(articleId, PersonPrincipal.CurrentPersonId))
        {
            throw new ForbiddenException($"Insufficient permissions to read the knowledge article with ID {articleId}.");
        }

        var entity = await knowledgeBaseRepository.GetByIdAsync(articleId, cancellationToken);
        if (entity is null)
        {
            throw new NotFoundException($"Knowledge article with ID {articleId} not found.");
        }

        return entity;
    }

    public async Task<KnowledgeBaseArticle> CreateAsync(CreateKnowledge article, CancellationToken cancellationToken)
    {
        var personId = PersonPrincipal.CurrentPersonId;
        var content = new HtmlTextModel(article.Content, article.Attachments);
        // A null service list becomes an empty list and a null display order becomes 0.
        CreateArticle createArticle = new CreateArticle()
        {
            Title = article.Name,
            Annotation = article.Annotation,
            AssignedServices = article.AssignedServices?.Select(s => s.Id).ToList() ?? new List<int>(),
            TextWithAttachmentsModel = content,
            DisplayToRequesters = article.DisplayToRequesters,
            DisplayOrder = article.DisplayOrder ?? 0,
        };

        try
        {
            var articleId = await apiArticleService.CreateAsync(createArticle, personId, cancellationToken);
            // The read-back runs the permission check too, so a creator without read access gets
            // ForbiddenException even though the article was created.
            var newArticle = await GetByIdAsync(articleId, cancellationToken);
            
            return newArticle;
        }
        catch (UnauthorizedAccessException uae)
        {
            // Only UnauthorizedAccessException from the core service is mapped to
            // ForbiddenException; other exceptions propagate unchanged.
            throw new ForbiddenException("Insufficient permissions to create the knowledge", uae);
        }
       
    }

    /// <summary>
    /// Delegates to the repository and is also the check used by GetByIdAsync.
    /// </summary>
    public bool CanReadKnowledge(int knowledgeId, int userId)
    {
        return knowledgeBaseRepository.CanReadKnowledge(knowledgeId, userId);
    }
}
