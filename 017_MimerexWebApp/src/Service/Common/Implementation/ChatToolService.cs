/*
 * Exposes Service Desk lookups as Semantic Kernel functions that a chat model can call: knowledge
 * base articles (internal and, when enabled, external), tickets, services, news and the current
 * user's assets. Each function queries its service or repository and returns compact ChatResult
 * records for the model to read. It also appends tile models to the public lists, so the caller
 * can show the same items next to the answer. Ticket searches turn the model's filters into an SQL
 * WHERE fragment, resolve person names to ids, and send any invalid filter back as a failed
 * ToolResult. Settings load lazily once per instance, and PersonId is passed into the searches, so
 * it needs to be set before any tool runs.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Repository;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common.Chatbot;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Microsoft.SemanticKernel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using static Mimerex.API.Utils.HtmlUtils;

namespace Mimerex.WebApp.Service.Common.Implementation;

/// <summary>
/// Holds state between calls. The tile lists grow with every tool call and the settings object is
/// cached, so results from several calls build up on one instance until a caller reads them.
/// Nothing in this class clears the lists.
/// </summary>
public class ChatToolService
{
    private readonly IArticleAIService _articleAIService;
    private readonly IAssistantActivationService _assistantActivationService;
    private readonly IAssistantSettingsService _assistantSettingsService;
    private readonly INewsService _newsService;
    private readonly IKnowledgeBaseService _knowledgeBaseService;
    private readonly IObjectsService _objectsService;
    private readonly ISectionService _sectionService;
    private readonly ITicketAIService _ticketAIService;
    private readonly IKnowledgeBaseRepository _knowledgeBaseRepository;
    private readonly IPropertyRepository _propertyRepository;
    private readonly ITicketService _ticketService;
    /// <summary>
    /// Stays null until the Settings property is first read.
    /// </summary>
    private AssistantSettings _settings;

    // Public data for response generation
    public List<BaseTileModel> Assets { get; set; } = new List<BaseTileModel>();
    /// <summary>
    /// Internal articles are stored here. External ones go to ExternalArticles, so the two can be
    /// shown apart even though the model receives them in a single list.
    /// </summary>
    public List<KnowledgeTile> Articles { get; set; } = new List<KnowledgeTile>();
    public List<KnowledgeTile> ExternalArticles { get; set; } = new List<KnowledgeTile>();
    public List<BaseTileModel> Tickets { get; set; } = new List<BaseTileModel>();
    public List<BaseTileModel> Services { get; set; } = new List<BaseTileModel>();
    public List<BaseTileModel> News { get; set; } = new List<BaseTileModel>();

    // Maximum number of items to retrieve for each data type.
    private const int MaxItemCount = 5;

    private AssistantSettings Settings
    {
        // The settings service is called at most once per instance. Later reads reuse the cached
        // object, so changes made after the first read are not seen by this instance.
        get => _settings ??= _assistantSettingsService.GetSettings();
    }

    /// <summary>
    /// Scopes the article, ticket and semantic searches to one person. It is 0 unless a caller sets
    /// it.
    /// </summary>
    public int PersonId { get; set; }
    public ChatToolService(
        IArticleAIService articleAIService,
        IAssistantActivationService assistantActivationService,
        IAssistantSettingsService assistantSettingsService,
        INewsService newsService,
        IKnowledgeBaseService knowledgeBaseService,
        IObjectsService objectsService,
        ISectionService sectionService,
        ITicketAIService ticketAIService,
        IKnowledgeBaseRepository knowledgeBaseRepository,
        IPropertyRepository propertyRepository,
        ITicketService ticketService)
    {
        _articleAIService = articleAIService;
        _assistantActivationService = assistantActivationService;
        _assistantSettingsService = assistantSettingsService;
        _newsService = newsService;
        _knowledgeBaseService = knowledgeBaseService;
        _objectsService = objectsService;
        _sectionService = sectionService;
        _ticketAIService = ticketAIService;
        _knowledgeBaseRepository = knowledgeBaseRepository;
        _propertyRepository = propertyRepository;
        _ticketService = ticketService;
    }

    /// <summary>
    /// Collects up to MaxItemCount full-text hits and up to MaxItemCount semantic hits, drops
    /// repeated ids and loads the articles. It returns their annotation and body as text. When the
    /// SharePoint knowledge base flag is on, external articles are appended after the internal
    /// ones.
    /// </summary>
    [KernelFunction("get_knowledge_base_articles")]
    [Description("""
        Get a list of articles from the knowledge base.
        Use the returned content to answer the question.
        """)]
    [return: Description("List of articles from the knowledge base.")]
    public async Task<List<ChatResult>> GetKnowledgeBaseArticlesAsync(
        [Description("Search text to find articles. It will be used for full-text and semantic search of articles.")]
        string searchText,
        CancellationToken cancellationToken)
    {
        // The current person's locale is used as the language code for the full-text article
        // search.
        int languageCode = PersonPrincipal.CurrentPerson.LocaleId();
        bool fullTextSearchEnabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();
        var articleIds = new List<int>();

        // Get articles using the full-text search.
        var suggestedArticles = await _knowledgeBaseRepository.SuggestArticlesAsync(searchText, MaxItemCount, false, fullTextSearchEnabled, PersonId, languageCode, cancellationToken);
        articleIds.AddRange(suggestedArticles.Select(a => a.Id));

        // Get articles using semantic search.
        bool useSemanticSearch = !searchText.IsBadForSemanticSearch() && _assistantActivationService.IsComputionOfSearchingVectorEnabled();

        if (useSemanticSearch)
        {
            // The minimum similarity comes from the assistant settings, which are loaded here if
            // this is their first use.
            var similarArticles = await _articleAIService.GetSimilarArticlesAsync(searchText, PersonId, MaxItemCount, Settings.SimilarKnowledges.SearchSimilarity, cancellationToken);
            articleIds.AddRange(similarArticles.Select(a => a.EntityId));
        }

        // An article found by both searches appears once. For example, full-text ids [3, 7] and
        // semantic ids [7, 9] become [3, 7, 9].
        articleIds = articleIds.Distinct().ToList();
        var articles = _knowledgeBaseRepository.GetByIds(articleIds);
        Articles.AddRange(articles.Select(a => new KnowledgeTile { Id = a.iArticleId, Name = a.sArticle }));

        var results = articles.Select(a => new ChatResult()
        {
            Id = $"article-{a.iArticleId}",
            Name = a.sArticle,
            Text = a.mArticleAnnotation + " " + (string.IsNullOrEmpty(a.HtmlArticle) ? a.mArticle : StripHtml(a.HtmlArticle)),
            Url = UrlHelper.DefaultAction("Index", "Knowledge", new { id = a.iArticleId }),
        }).ToList();

        // When the SharePoint flag is off, only internal articles are returned and the external
        // searches never run.
        if (_propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value==false)
            return results;

        var searchSettings = new ArticleSearchSetting
        {
            SearchText = searchText,
            PersonId = PersonId,
            SearchInRoot = true,
            IsSemanticSearch = false,
            SimilarityPercent = Settings.SimilarKnowledges.SearchSimilarity,
        };
        var externalArticles = new List<Mimerex.API.Common.Model.ExternalArticleModel>();
        
        // The full-text external search runs first, and its order sets the base order of external
        // results.
        externalArticles.AddRange(await _knowledgeBaseService.GetExternalKnowledgeArticlesAsync(searchSettings, null, cancellationToken));
       
        if (useSemanticSearch)
        {
            searchSettings.IsSemanticSearch = true;
            var semanticSearchArticles = await _knowledgeBaseService.GetExternalKnowledgeArticlesAsync(searchSettings, null, cancellationToken);
            foreach (var article in semanticSearchArticles)
            {
                // Matches are found by Id. A semantic hit replaces the full-text hit at the same
                // position, so the earlier order is kept. Articles not already present are
                // appended at the end.
                var existingIndex = externalArticles.FindIndex(a => a.Id == article.Id);
                if (existingIndex >= 0)
                {
                    //For same articles takes the semantic search result
                    externalArticles[existingIndex] = article;
                }
                else
                {
                    externalArticles.Add(article);
                }
            }
        }
        //Replace space with %20
        externalArticles.ForEach(a => a.Url = a.Url?.Replace(" ", "%20"));
        // External articles get ids by position, not by their own Id. The first is external-1, the
        // second external-2, and the tiles reuse the same numbers, so the ChatResult and the tile
        // for one article line up.
        var index = 0;
        foreach (var article in externalArticles)
        {
            index++;
            results.Add(new ChatResult()
            {
                Id = $"external-{index}",
                Name = article.Name,
                Text = article.Text,
                Url = article.Url,
            });

            // Add to ExternalArticles list
            ExternalArticles.Add(new KnowledgeTile
            {
                Id = index,
                Name = article.Name,
                Text = article.Text,
                Url = article.Url
            });
        }
        return results;
    }

    /// <summary>
    /// If any filter is invalid, it fails before searching and returns the collected error text to
    /// the model. Otherwise the search text, the WHERE fragment and the optional ordering go to
    /// GetTicketsAsync.
    /// </summary>
    [KernelFunction("find_tickets")]
    [Description("Find and display the list of tickets in Service Desk that match the given query.")]
    [return: Description("Returns the list of found tickets.")]
    public async Task<ToolResult<List<ChatTicketResult>>> FindTicketsAsync([Description("The ticket query containing search text and filters.")] TicketQuery ticketQuery, CancellationToken cancellationToken)
    {
        var whereConditionResult = await BuildWhereConditionAsync(ticketQuery, cancellationToken);
        if (!whereConditionResult.Success)
        {
            return ToolResult<List<ChatTicketResult>>.Fail(whereConditionResult.Error);
        }

        var whereCondition = whereConditionResult.Value;
        var orderBy = GetOrderByClause(ticketQuery);
        // Without a limit from the model, up to 50 tickets are requested. The other tools use
        // MaxItemCount instead.
        var count = ticketQuery.Limit ?? 50;

        // A missing search text is passed on as an empty string, so GetTicketsAsync never receives
        // null.
        var ticketsResult = await GetTicketsAsync(ticketQuery.SearchText ?? string.Empty, whereCondition, orderBy, count, cancellationToken);
        return ToolResult<List<ChatTicketResult>>.Ok(ticketsResult);
    }

    [KernelFunction("find_services")]
    [Description("""
           Find and display the list of services in Service Desk that contain given search text.
           Use the returned content to suggest services for submitting a new ticket or to answer the question about available services.
           """)]
    [return: Description("Returns the list of found services.")]
    public async Task<List<ChatResult>> FindServicesAsync([Description("Search text to find services. It will be used for full-text and semantic search of services.")]
        string searchText, CancellationToken cancellationToken)
    {
        // The suggested service tiles are kept exactly as returned. Each ChatResult links to the
        // portal page for that service id.
        var services = await _sectionService.SuggestServicesForRequesterAsync(searchText, MaxItemCount, 2, true, cancellationToken);
        Services.AddRange(services);

        return services.Select(s => new ChatResult()
        {
            Id = $"service-{s.Id}",
            Name = s.Name,
            Text = s.Description,
            Url = UrlHelper.Action("Index", "Portal", new { serviceId = s.Id }),
        }).ToList();
    }

    [KernelFunction("find_news")]
    [Description("""
           Find and display the list of news in Service Desk that contain given search text.
           Use the returned content to answer the question about the news.
           """)]
    [return: Description("Returns the list of found news.")]
    public async Task<List<ChatResult>> FindNewsAsync([Description("Search text to find news. It will be used for full-text and semantic search of news.")]
        string searchText, CancellationToken cancellationToken)
    {
        // Each news item's own Url is passed through unchanged, unlike the other tools, which
        // build links with UrlHelper.
        var news = await _newsService.SuggestNewsAsync(searchText, MaxItemCount, 2, true, cancellationToken);
        News.AddRange(news);

        return news.Select(n => new ChatResult()
        {
            Id = $"news-{n.Id}",
            Name = n.Name,
            Text = n.Description,
            Url = n.Url,
        }).ToList();
    }

    [KernelFunction("find_my_assets")]
    [Description("""
           Find and display the list of users assets that contain given search text.
           Use the returned content to answer the question about the user's assets.
           """)]
    [return: Description("Returns the list of found assets.")]
    public async Task<List<ChatResult>> FindMyAssetsAsync([Description("Search text to find assets. It will be used for full-text and semantic search of assets.")]
        string searchText, CancellationToken cancellationToken)
    {
        // A user with no entrusted assets gets an empty list, and the suggestion search is not
        // run.
        bool haveAnyEntrusedAssets = await _objectsService.HaveAnyEntrustedAssets(cancellationToken);
        if (!haveAnyEntrusedAssets)
        {
            return [];
        }

        var assets = await _objectsService.SuggestMyAssetsAsync(searchText, MaxItemCount, 2, true, cancellationToken);
        Assets.AddRange(assets);

        return assets.Select(a =>
        {
            // Relies on each asset suggestion being an AssetTileModel, since the text for the
            // model needs the class, manufacturer, model, path and value fields.
            var asset = (AssetTileModel)a;
            return new ChatResult()
            {
                Id = $"asset-{a.Id}",
                Name = asset.Name,
                Text = $"Class: {asset.Class}\r\nManufacturer: {asset.Manufacturer}\r\nModel: {asset.Model}\r\nPath: {asset.Path}\r\nValue: {asset.Value}",
                Url = UrlHelper.Action("Index", "Objects", new { id = asset.Id }),
            };
        }).ToList();
    }

    /// <summary>
    /// Builds SQL conditions from the tag or number and from each filter, then joins them with AND.
    /// Errors from all filters are gathered, so one failure message lists every problem instead of
    /// stopping at the first.
    /// </summary>
    private static async Task<ToolResult<string>> BuildWhereConditionAsync(TicketQuery ticketQuery, CancellationToken cancellationToken)
    {
        var conditions = new List<string>();
        var errors = new List<string>();

        // Filter by ticket tag or number.
        if (!string.IsNullOrEmpty(ticketQuery.TicketTagOrNumber))
        {
            int numberFromTag = ExtractNumber(ticketQuery.TicketTagOrNumber);

            // For example, "REQ-0042" gives 42 and an exact match on the ticket id. Text with no
            // digits, or only zeros, gives 0 and falls back to a tag search.
            if (numberFromTag > 0)
            {
                // If a valid number (TicketId) was extracted, use it for an exact match.
                conditions.Add($"HDT.iHdTicketId = {numberFromTag}");
            }
            else
            {
                // Otherwise, if no valid number was found, use the original tag for a LIKE search.
                string safeTicketText = ticketQuery.TicketTagOrNumber.Replace("'", "''");
                // Single quotes are doubled so the text stays inside the SQL literal. For example,
                // O'Neil becomes O''Neil.
                conditions.Add($"HDT.sHdTicketMessageTag LIKE '%{safeTicketText}%'");
            }
        }

        // Filter by filters.
        var filters = ticketQuery.Filters ?? new List<TicketRecordFilter>();
        foreach (var filter in filters)
        {
            // Any column missing from ColumnMapping is reported and skipped. The remaining filters
            // are still checked, so their errors are collected too.
            if (!ColumnMapping.TryGetValue(filter.Column, out var column))
            {
                errors.Add($"Unsupported filter column: {filter.Column}");
                continue;
            }

            // Bool columns are converted to IS NULL / IS NOT NULL conditions.
            if (filter.Column is TicketFilterColumn.IsOpened or TicketFilterColumn.IsWaitingForApproval)
            {
                // These columns hold a date or an id rather than a flag, so only equality with a
                // boolean value can be turned into a null check.
                if (filter.Operator != FilterOperator.Eq)
                {
                    errors.Add($"{filter.Column} supports only operator {FilterOperator.Eq}");
                    continue;
                }

                var valueResult = GetBool(filter.Value);
                if (!valueResult.Success)
                {
                    errors.Add($"{filter.Column} supports only operator {FilterOperator.Eq} and boolean values 0, 1, true, false");
                    continue;
                }

                if (filter.Column == TicketFilterColumn.IsOpened)
                {
                    // A ticket with no resolved date counts as open. So IsOpened = true becomes
                    // HDT.dHdTicketResolved IS NULL, and false becomes IS NOT NULL.
                    var condition = valueResult.Value ? $"{column} IS NULL"  // IsOpened = 1
                                                      : $"{column} IS NOT NULL"; // IsOpened = 0
                    conditions.Add(condition);
                }
                else
                {
                    // A ticket counts as waiting for approval when it has an approval id.
                    var condition = valueResult.Value ? $"{column} IS NOT NULL"  // IsWaitingForApproval = 1
                                                      : $"{column} IS NULL";      // IsWaitingForApproval = 0
                    conditions.Add(condition);
                }
                continue;
            }

            // Requester and Solver filters are resolved to person ids using the suggest person method.
            if (filter.Operator is FilterOperator.Eq or FilterOperator.Neq &&
                filter.Column is TicketFilterColumn.Requester or TicketFilterColumn.Solver)
            {
                // Eq and Neq on a person compare person ids, not names. Other operators on these
                // columns fall through to text matching on the mapped name column; for example,
                // Contains on Requester becomes PR.sPerson LIKE '%value%'.
                var personIdResult = await ResolvePersonIdAsync(filter.Value, cancellationToken);
                if (personIdResult.Success)
                {
                    column = filter.Column == TicketFilterColumn.Requester ? "HDT.liHdTicketUserPersonId" : "HDT.liHdTicketSolverPersonId";
                    var condition = $"{column} {(filter.Operator == FilterOperator.Eq ? "=" : "!=")} {personIdResult.Value}";
                    conditions.Add(condition);
                }
                else
                {
                    // A person that cannot be resolved adds the resolver's message to the errors,
                    // so the whole query fails with that explanation.
                    errors.Add($"Could not resolve person for {filter.Column}. {personIdResult.Error}");
                }
                continue;
            }

            // All other filters are handled as string conditions with all possible operators.
            var safeTextValue = (filter.Value ?? string.Empty).Replace("'", "''");
            // Every value is compared as quoted text, whatever the column.
            string filterSql = filter.Operator switch
            {
                FilterOperator.Eq => $"{column} = '{safeTextValue}'",
                FilterOperator.Neq => $"{column} != '{safeTextValue}'",
                FilterOperator.Gt => $"{column} > '{safeTextValue}'",
                FilterOperator.Lt => $"{column} < '{safeTextValue}'",
                FilterOperator.Gte => $"{column} >= '{safeTextValue}'",
                FilterOperator.Lte => $"{column} <= '{safeTextValue}'",
                FilterOperator.Contains => $"{column} LIKE '%{safeTextValue}%'",
                FilterOperator.StartsWith => $"{column} LIKE '{safeTextValue}%'",
                _ => null,
            };
            // An operator the switch does not handle yields null, and that filter is dropped
            // without an error.
            if (!string.IsNullOrEmpty(filterSql))
            {
                conditions.Add(filterSql);
            }
        }

        if (errors.Count > 0)
        {
            // For example, one unmapped column plus an IsOpened filter using Contains produce one
            // message with both texts separated by "; ".
            return ToolResult<string>.Fail(string.Join("; ", errors) ?? "");
        }

        // With no tag and no filters the result is a successful null, not an empty string.
        var whereCondition = conditions.Count > 0 ? string.Join(" AND ", conditions) : null;
        return ToolResult<string>.Ok(whereCondition);
    }

    /// <summary>
    /// Also used for ORDER BY, so every mapped column can be sorted on. IsOpened and ResolvedAt
    /// both map to the resolved date column.
    /// </summary>
    private static readonly Dictionary<TicketFilterColumn, string> ColumnMapping = new()
    {
        { TicketFilterColumn.CreatedAt, "HDT.dHdTicket" },
        { TicketFilterColumn.ClosedAt, "HDT.ClosedDate" },
        { TicketFilterColumn.ResolvedAt, "HDT.dHdTicketResolved" },
        { TicketFilterColumn.IsWaitingForApproval, "HDT.ApprovalId" },
        { TicketFilterColumn.IsOpened, "HDT.dHdTicketResolved" },
        { TicketFilterColumn.Requester, "PR.sPerson" },
        { TicketFilterColumn.Solver, "PS.sPerson" },
        { TicketFilterColumn.ServiceName, "S.LocalizedSection" },
    };

    private static async Task<ToolResult<int>> ResolvePersonIdAsync(string value, CancellationToken cancellationToken)
    {
        // Using param @me directly return the current logged person id.
        if (value == "@me")
        {
            return ToolResult<int>.Ok(PersonPrincipal.CurrentPersonId);
        }

        // Otherwise, resolve the person using suggestions.
        var persons = (await tPerson.SuggestAsync(value, null, false, null, cancellationToken, true)).ToList();
        // Only a single match is accepted, which avoids filtering by the wrong person.
        if (persons.Count == 1)
        {
            // Person was found
            return ToolResult<int>.Ok(persons[0].PersonId);
        }

        if (persons.Count > 1)
        {
            // If multiple persons found, inform the user.
            string multipleSuggestions = $"Multiple persons found for value '{value}': {string.Join(", ", persons.Select(p => p.DisplayLine1))}. Please provide a more specific value.";
            return ToolResult<int>.Fail(multipleSuggestions);
        }

        // Person not found.
        return ToolResult<int>.Fail($"Could not resolve person for value '{value}'");
    }

    /// <summary>
    /// Returns null when no ordering was asked for or the column is unmapped. For example,
    /// CreatedAt with Ascending gives "HDT.dHdTicket ASC", and any other direction gives DESC.
    /// </summary>
    private static string GetOrderByClause(TicketQuery ticketQuery)
    {
        if (!ticketQuery.OrderBy.HasValue)
        {
            return null;
        }

        if (!ColumnMapping.TryGetValue(ticketQuery.OrderBy.Value, out var column))
        {
            return null;
        }

        var direction = ticketQuery.OrderDirection == OrderDirection.Ascending ? "ASC" : "DESC";
        return column + " " + direction;
    }

    private async Task<List<ChatTicketResult>> GetTicketsAsync(string searchText, string whereCondition, string orderBy, int count, CancellationToken cancellationToken)
    {
        var tickets = new List<ChatTicketResult>();
        // Uses the same semantic-search check as the article tool, with the similarity threshold
        // taken from the ticket settings instead.
        bool useSemanticSearch = !searchText.IsBadForSemanticSearch() && _assistantActivationService.IsComputionOfSearchingVectorEnabled();
        var similarTickets = useSemanticSearch
            ? (await _ticketAIService.GetSimilarTicketsAsync(searchText, PersonId, MaxItemCount, Settings.SimilarTickets.SearchSimilarity, cancellationToken)).ToList()
            : null;
        // Without semantic search the id list is empty rather than null, together with the
        // filters, ordering and count.
        List<int> ticketIds = similarTickets?.Select(t => t.EntityId).ToList() ?? [];
        var suggestedTickets = (await _ticketService.GetSuggestionsAsync(searchText, ticketIds, whereCondition, orderBy, count, cancellationToken)).ToList();
        // The suggestion rows are dynamic, so TicketId is read at run time and cast to object for
        // the route values.
        foreach (dynamic suggestedTicket in suggestedTickets)
        {
            var ticket = (TicketsTileModel)TilesHelper.GetTileFromDynamic(typeof(TicketsTileModel), suggestedTicket);
            // Makes the tile a link, pointing at the ticket page built on the next line.
            ticket.DontUseHref = false;
            ticket.Url = UrlHelper.DefaultAction("Index", "Ticket", new { id = (object)suggestedTicket.TicketId });
            Tickets.Add(ticket);

            // The same ticket feeds both the tile list and the compact result the model reads,
            // with the tag, requester, service and state taken from the tile's properties.
            tickets.Add(new ChatTicketResult()
            {
                Id = $"ticket-{ticket.Id}",
                Name = ticket.Name,
                Tag = ticket.TicketProperties.RequestTag,
                Requester = ticket.TicketProperties.Requester,
                Service = ticket.TicketProperties.SectionName,
                State = ticket.TicketProperties.State,
                Url = ticket.Url,
            });
        }

        return tickets;
    }

    /// <summary>
    /// Takes the first run of digits anywhere in the text: "REQ-00123" gives 123 and "abc" gives 0.
    /// A run too large for an int fails TryParse and also gives 0, which the caller treats as no
    /// number.
    /// </summary>
    private static int ExtractNumber(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return 0;
        }

        // This regex matches one or more digits in the input.
        Match match = Regex.Match(input, @"\d+");

        if (match.Success)
        {
            // Convert the matched string into an integer.
            int.TryParse(match.Value, out int id);
            return id;
        }
        return 0;
    }

    /// <summary>
    /// Accepts only 0, 1, true and false. Null, empty or any other text fails with a message the
    /// model can show or act on.
    /// </summary>
    private static ToolResult<bool> GetBool(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return ToolResult<bool>.Fail("Boolean input is null or empty. Supported values are 0, 1, true, false.");
        }

        // The value is trimmed and lower-cased first, so " TRUE " is read as true.
        input = input.Trim().ToLower();
        if (input == "0" || input == "false")
            return ToolResult<bool>.Ok(false);

        if (input == "1" || input == "true")
            return ToolResult<bool>.Ok(true);

        return ToolResult<bool>.Fail("Invalid boolean value. Supported values are 0, 1, true, false.");
    }
}
