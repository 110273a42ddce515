/*
 * Exposes knowledge base, ticket, service, news and asset lookups, plus ticket creation, as
 * Semantic Kernel functions that a chat model can call. Each result carries an id with a source
 * prefix so answers can point back to what was used. Besides returning results to the model, every
 * tool appends display tiles to the public lists and a one-line summary to CallData, so one
 * instance gathers everything a conversation found. PersonId must be set before any tool runs,
 * because the searches and ticket creation are scoped by it. Ticket search sends the model's
 * structured query through BuildWhereConditionAsync, which turns filters into SQL condition text,
 * and then through GetTicketsAsync, which merges semantic matches with the ticket service's own
 * suggestions.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common.Chatbot;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.Common
{
    /// <summary>
    /// All tool methods share the state on the instance: the tile lists, CallData and PersonId.
    /// Settings is loaded at most once per instance.
    /// </summary>
    public class ChatToolService
    {
        #region Ctors   

        /// <summary>
        /// The constructor stores its dependencies and creates every tile list and CallData empty.
        /// The tool methods only append to these lists and never replace them, so callers can read
        /// them after the model has finished calling tools.
        /// </summary>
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
            IColumnRepository columnRepository,
            ICustomItemRepository customItemRepository,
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
            _columnRepository = columnRepository;
            _customItemRepository = customItemRepository;
            _ticketService = ticketService;

            Assets = new();
            Articles = new();
            ExternalArticles = new();
            Tickets = new();
            CreatedTickets = new();
            Services = new();
            News = new();

            CallData = new();
        }
        #endregion

        #region Properties

        private Mimerex.API.AI.Service.Interfaces.IArticleAIService _articleAIService;

        private Mimerex.API.AI.Service.Interfaces.IAssistantActivationService _assistantActivationService;

        private Mimerex.API.AI.Service.Interfaces.IAssistantSettingsService _assistantSettingsService;

        private Mimerex.WebApp.Service.SD.Interfaces.INewsService _newsService;

        private Mimerex.WebApp.Service.SD.Interfaces.IKnowledgeBaseService _knowledgeBaseService;

        private Mimerex.WebApp.Service.AM.Interfaces.IObjectsService _objectsService;

        private Mimerex.WebApp.Service.SD.Interfaces.ISectionService _sectionService;

        private Mimerex.API.AI.Service.Interfaces.ITicketAIService _ticketAIService;

        private Mimerex.WebApp.Repository.SD.Interfaces.IKnowledgeBaseRepository _knowledgeBaseRepository;

        private Mimerex.API.Common.Repository.Interfaces.IPropertyRepository _propertyRepository;

        private Mimerex.API.Common.Repository.Interfaces.IColumnRepository _columnRepository;

        private Mimerex.API.Common.Repository.Interfaces.ICustomItemRepository _customItemRepository;

        private Mimerex.WebApp.Service.SD.Ticket.Interfaces.ITicketService _ticketService;

        /// <summary>
        /// Caps each knowledge-base search and each semantic ticket search. Because article keyword
        /// and semantic results are merged, up to twice this many distinct articles can be loaded.
        /// </summary>
        private const int MaxItemCount = 5;

        /// <summary>
        /// Maps each filterable ticket column to the SQL column expression used in WHERE and ORDER
        /// BY text. A column missing from this map is reported as unsupported by
        /// BuildWhereConditionAsync. IsOpened reuses the resolved-date column and is tested only
        /// for NULL. Requester and Solver map to name columns, which are swapped for person-id
        /// columns when the operator is Eq or Neq.
        /// </summary>
        static readonly Dictionary<TicketFilterColumn, string> ColumnMapping = new()
        {
            { TicketFilterColumn.CreatedAt, "HDT.dHdTicket" },
            { TicketFilterColumn.ClosedAt, "HDT.ClosedDate" },
            { TicketFilterColumn.ResolvedAt, "HDT.dHdTicketResolved" },
            { TicketFilterColumn.IsWaitingForApproval, "HDT.ApprovalId" },
            { TicketFilterColumn.IsOpened, "HDT.dHdTicketResolved" },
            { TicketFilterColumn.Requester, "PR.sPerson" },
            { TicketFilterColumn.Solver, "PS.sPerson" },
            { TicketFilterColumn.ServiceName, "S.LocalizedSection" }
        };

        AssistantSettings _settings;
        /// <summary>
        /// Loaded lazily on first use and then cached, so the settings service is called at most
        /// once per instance, even across several tool calls.
        /// </summary>
        AssistantSettings Settings => _settings ??= _assistantSettingsService.GetSettings();

        public int PersonId { get; set; }

        /// <summary>
        /// Display tiles collected from every tool call. Repeated calls append more items and never
        /// remove earlier ones.
        /// </summary>
        public List<BaseTileModel> Assets { get; set; }
        public List<KnowledgeTile> Articles { get; set; }

        public List<KnowledgeTile> ExternalArticles { get; set; }
        public List<BaseTileModel> Tickets { get; set; }
        public List<BaseTileModel> CreatedTickets { get; set; }
        public List<BaseTileModel> Services { get; set; }

        public List<BaseTileModel> News { get; set; }

        /// <summary>
        /// Human-readable log lines, one or two per tool call, recording the query and either the
        /// hit count or the error.
        /// </summary>
        public List<string> CallData { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// The KernelFunction and Description attributes expose this method to the model under the
        /// given name. The description texts are what the model sees when it decides to call the
        /// tool and how to fill its arguments.
        /// </summary>
        [KernelFunction("get_knowledge_base_articles")]
        [Description("Get a list of articles from the knowledge base.\r\nUse the returned content to answer the question.")]
        [return: Description("List of articles from the knowledge base.")]
        public async Task<List<ChatResult>> GetKnowledgeBaseArticlesAsync(
           [Description("Search text to find articles. It will be used for full-text and semantic search of articles.")]
           string searchText,
           CancellationToken cancellationToken)
        {
            // Passed as the localeId of the keyword suggestion, alongside the cached
            // full-text-search flag for the current person.
            var isCompletion = PersonPrincipal.CurrentPerson.LocaleId();
            var withFullText = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();

            List<int> articleIds = new List<int>();

            // First pass: keyword or full-text suggestions, limited to MaxItemCount and scoped to
            // PersonId.
            var simpleSuggestion = await _knowledgeBaseRepository.SuggestArticlesAsync(
                query: searchText,
                top: MaxItemCount,
                mainPage: false,
                isFTSEnabled: withFullText,
                personId: PersonId,
                localeId: isCompletion,
                cancellationToken: cancellationToken);

            articleIds.AddRange(simpleSuggestion.Select(a => a.Id));

            // Semantic search runs only when the text passes the IsBadForSemanticSearch check and
            // vector search computation is enabled. The same flag later decides whether external
            // articles get a second, semantic pass.
            var useSemanticSearch = !searchText.IsBadForSemanticSearch() && _assistantActivationService.IsComputionOfSearchingVectorEnabled();

            if (useSemanticSearch)
            {
                var semanticSuggestions = await _articleAIService.GetSimilarArticlesAsync(
                    text: searchText,
                    personId: PersonId,
                    count: MaxItemCount,
                    similarityPercent: Settings.SimilarKnowledges.SearchSimilarity,
                    cancellationToken: cancellationToken);

                // Semantic hits are identified by EntityId and appended after the keyword hits, so
                // the same article can appear twice before Distinct.
                articleIds.AddRange(semanticSuggestions.Select(a => a.EntityId));
            }

            // Distinct keeps the first occurrence of each id. For example, keyword ids [4, 9] and
            // semantic ids [9, 12] become [4, 9, 12], and one GetByIds call loads all of them.
            articleIds = articleIds.Distinct().ToList();
            var articles = _knowledgeBaseRepository.GetByIds(articleIds);

            // Articles are loaded by id, so the order of the tiles and of the results follows what
            // GetByIds returns, not the search ranking.
            Articles.AddRange(articles.Select(a => new KnowledgeTile
            {
                Id = a.iArticleId,
                Name = a.sArticle
            }));

            // The model gets the annotation and the body. The HTML body is stripped to text when
            // present, and the plain mArticle body is used only when the HTML is null or empty.
            var articlesResult =
                articles
                    .Select(a => new ChatResult
                    {
                        Id = $"article-{a.iArticleId}",
                        Name = a.sArticle,
                        Text = a.mArticleAnnotation + " " + (string.IsNullOrEmpty(a.HtmlArticle) ? a.mArticle : a.HtmlArticle.StripHtml()),
                        Url = UrlHelper.DefaultAction("Index", "Knowledge", new { id = a.iArticleId })                        
                    }).ToList();

            // Logged before the external step, so internal and external counts appear as separate
            // CallData lines.
            CallData.Add($"{nameof(GetKnowledgeBaseArticlesAsync)}: '{searchText}', Articles: {articlesResult.Count}"); 

            // When the SharePoint knowledge base property is off, only internal articles are
            // returned and nothing external is searched or logged.
            if (!_propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value)
            {
                return articlesResult;
            }

            // The same settings object is reused for both external passes. Only IsSemanticSearch
            // is flipped between them.
            var searchSettings = new ArticleSearchSetting
            {
                SearchText = searchText,
                PersonId = PersonId,
                SearchInRoot = true,
                IsSemanticSearch = false,
                SimilarityPercent = Settings.SimilarKnowledges.SearchSimilarity
            };

            var externalArticles = new List<ExternalArticleModel>();

            var externalSuggestions = await _knowledgeBaseService.GetExternalKnowledgeArticlesAsync(searchSettings, cancellationToken: cancellationToken);
            externalArticles.AddRange(externalSuggestions);

            // The semantic external pass overwrites a keyword hit with the same Id in place,
            // keeping its position, and appends new ones. For example, keyword [A, B] and semantic
            // [B', C] give [A, B', C].
            if (useSemanticSearch)
            {
                searchSettings.IsSemanticSearch = true;

                var semanticExternalSuggestions = await _knowledgeBaseService.GetExternalKnowledgeArticlesAsync(searchSettings,cancellationToken: cancellationToken);
                foreach (var article in semanticExternalSuggestions)
                {
                    var foundIndex = externalArticles.FindIndex(a => a.Id == article.Id);
                    if (foundIndex >= 0)
                    {
                        externalArticles[foundIndex] = article;
                    }
                    else
                    {
                        externalArticles.Add(article);
                    }
                }
            }

            // Spaces in external URLs are percent-encoded so they stay valid links. Null URLs stay
            // null.
            externalArticles.ForEach(a => a.Url = a.Url?.Replace(" ", "%20"));

            // External articles get sequential ids starting at 1 in merged order, not their source
            // ids. For example, the third merged article becomes "external-3" in the result and Id
            // 3 in its tile. The numbering restarts at 1 on every call.
            int number = 0;
            foreach (var article in externalArticles)
            {
                number++;
                articlesResult.Add(new ChatResult
                {
                    Id = $"external-{number}",
                    Name = article.Name,
                    Text = article.Text,
                    Url = article.Url
                });

                ExternalArticles.Add(new KnowledgeTile
                {
                    Id = number,
                    Name = article.Name,
                    Text = article.Text,
                    Url = article.Url
                });
            }

            CallData.Add($"{nameof(GetKnowledgeBaseArticlesAsync)}: '{searchText}', ExternalArticles: {externalArticles.Count}");

            return articlesResult;
        }

        [KernelFunction("find_tickets")]
        [Description("Find and display the list of tickets in Service Desk that match the given query.\r\n\r\n" +
                     "- When the user specifies a person (e.g. 'tickets from James', 'tickets requested by Veronica Palmer'),\r\n" +
                     "  use a filter on the Requester or Solver column instead of searchText.\r\n" +
                     "- Only use searchText when there is no obvious structured field (Requester, Solver, ServiceName, etc.)\r\n" +
                     "  that matches the user's intent.\r\n" +
                     "- Examples:\r\n" +
                     "  - 'find tickets from James' → filters: [{ column: \"Requester\", operator: \"Contains\", value: \"James\" }]\r\n" +
                     "  - 'my tickets' → filters: [{ column: \"Requester\", operator: \"Eq\", value: \"@me\" }]\r\n" +
                     "  - 'tickets solved by Jan Novak' → filters: [{ column: \"Solver\", operator: \"Contains\", value: \"Jan Novak\" }]\"")]
        [return: Description("Returns the list of found tickets.")]
        public async Task<ToolResult<List<ChatTicketResult>>> FindTicketsAsync(
            [Description("The ticket query containing search text and filters.")]
            TicketQuery ticketQuery,
            CancellationToken cancellationToken)
        {
            // Any invalid filter fails the whole call. The combined error text goes back to the
            // model so it can correct the query, and no tickets are searched.
            var whereConditionResult = await BuildWhereConditionAsync(ticketQuery, cancellationToken);
            if(!whereConditionResult.Success)
            {
                CallData.Add($"{nameof(FindTicketsAsync)}: {ticketQuery}, Error: {whereConditionResult.Error}");
                return ToolResult<List<ChatTicketResult>>.Fail(whereConditionResult.Error);
            }

            var whereCondition = whereConditionResult.Value;

            // The requested order column is translated through the same ColumnMapping as the
            // filters.
            var orderBy = FilteringUtility.GetOrderByClause(ticketQuery.OrderBy, ticketQuery.OrderDirection, ColumnMapping, true);
            // A missing limit defaults to 20 and larger values are clamped. For example, null
            // gives 20, 50 gives 20 and 5 gives 5.
            var count = ticketQuery.Limit ?? 20;
            if (count > 20)
            {
                count = 20; // Limit to maximum 20 tickets
            }
            // Null search text becomes an empty string. The tickets found go to the Tickets list,
            // not CreatedTickets.
            var tickets = await GetTicketsAsync(ticketQuery.SearchText ?? string.Empty, whereCondition, orderBy, count, isCreated: false, cancellationToken);

            CallData.Add($"{nameof(FindTicketsAsync)}: {ticketQuery}, Tickets: {tickets.Count}");

            return ToolResult<List<ChatTicketResult>>.Ok(tickets);
        }

        [KernelFunction("create_ticket")]
        [Description("Create a new ticket in Service Desk.\r\nUse this function to create a ticket from the conversation for a specific service.\r\nWhen you think that there is more information needed from the user to solve the issue,\r\nask the user for the additional information before creating the ticket.\r\nBefore using this function, show the user a summary of the ticket details and ask for confirmation with \"yes\" (in user's language) to create the ticket.\r\nThe initial message should contain chat summary with all important information for the solver.\r\nInclude instructions with possible solution for the solver (instead of writing \"Request:\") or steps to reproduce the issue in the message if available.\r\nThere is no need to include the requester name in the ticket name or message, as it is automatically set to the current user.\r\nReturn the ID of the created ticket in the response in UsedSourceIds to show the created ticket to the user.")]
        [return: Description("Returns the created ticket.")]
        public async Task<ToolResult<ChatTicketResult>> CreateTicketAsync(
            [Description("The service ID for which the ticket will be created.")]
            int serviceId,
            [Description("The ticket name to create. Contains the title or subject of the ticket.")]
            string ticketName,
            [Description("The message in the HTML format to include in the ticket.")]
            string message,
            CancellationToken cancellationToken)
        {
            // All failures are caught, so the model always gets a ToolResult. The exception
            // message goes only into CallData, and the model sees a generic failure text.
            try
            {
                // The ticket is created for PersonId as requester, with a localized note that the
                // agent created it. The returned id drives the lookup that follows.
                int ticketId = _ticketService.CreateTicketSimplified(serviceId, PersonId, ticketName, message, Localization.TicketCreatedByAgent);
                // The new ticket is read back through the normal ticket search, using a condition
                // on its id and a limit of 1. isCreated puts its tile in CreatedTickets. No search
                // text and no ordering are passed.
                var tickets = await GetTicketsAsync(string.Empty, $"HDT.iHdTicketId = {ticketId}", null, 1, isCreated: true, cancellationToken);

                var ticket = tickets.FirstOrDefault();
                // Creation has already happened at this point, so this failure reports the id to
                // the model instead of suggesting a retry that would create a duplicate.
                if(ticket == null)
                {
                    CallData.Add($"{nameof(CreateTicketAsync)}: TicketId: {ticketId}, Error: Ticket created but could not be retrieved.");
                    return ToolResult<ChatTicketResult>.Fail($"Ticket with ID {ticketId} was created but could not be retrieved.");
                }

                CallData.Add($"{nameof(CreateTicketAsync)}: TicketId: {ticketId}");
                return ToolResult<ChatTicketResult>.Ok(ticket);
            }
            catch (Exception ex)
            {
                CallData.Add($"{nameof(CreateTicketAsync)}: Error: An error occurred while creating the ticket: {ex.Message}");
                return ToolResult<ChatTicketResult>.Fail($"An error occurred while creating the ticket.");
            }
        }

        [KernelFunction("find_services")]
        [Description("Find and display the list of services in Service Desk that contain given search text.\r\nUse the returned content to suggest services for submitting a new ticket or to answer the question about available services.")]
        [return: Description("Returns the list of found services.")]
        public async Task<List<ServiceChatResult>> FindServicesAsync(
           [Description("Search text to find services. It will be used for full-text and semantic search of services.")]
           string searchText,
           CancellationToken cancellationToken)
        {
            // Asks for up to 10 services, with 5 as the minimal additional item count. These
            // values are fixed here, unlike the article search, which uses MaxItemCount.
            var services = (await _sectionService.SuggestServicesForRequesterAsync(
                    query: searchText,
                    top: 10,
                    minimalAdditionalItemCount: 5,
                    mainPage: true,
                    cancellationToken: cancellationToken))
                .ToList();


            CallData.Add($"{nameof(FindServicesAsync)}: '{searchText}', Services: {services.Count}");
            Services.AddRange(services);

            // The custom column is looked up once per call and then checked for each service. If
            // the column does not exist, every service reports ticket creation as disabled.
            var enableAITicketCreationColumn = _columnRepository.GetByName("tHdSectionCust", "EnableAIAgentTicketCreation");

            return services.Select(s => new ServiceChatResult
            {
                Id = $"service-{s.Id}",
                Name = s.Name,
                Text = s.Description,
                Url = UrlHelper.Action("Index", "Portal", new { serviceId = s.Id }),
                EnableAIAgentTicketCreation = IsTicketCreationEnabled(s.Id, enableAITicketCreationColumn)
            }).ToList();
        }

        /// <summary>
        /// Enabled only when the first custom value stored for this service in the column is the
        /// boolean true. A missing column, no stored value, null, false or a non-boolean value all
        /// give false.
        /// </summary>
        bool IsTicketCreationEnabled(int serviceId, Mimerex.API.Common.Model.Database.tColumn column)
        {
            if (column == null)
            {
                return false;
            }

            var columnValues = _customItemRepository.GetValues(new[] { column }, serviceId);
            var value = columnValues.FirstOrDefault()?.Value;
            return value is true;
        }

        [KernelFunction("find_news")]
        [Description("Find and display the list of news in Service Desk that contain given search text.\r\nUse the returned content to answer the question about the news.")]
        [return: Description("Returns the list of found news.")]
        public async Task<List<ChatResult>> FindNewsAsync(
           [Description("Search text to find news. It will be used for full-text and semantic search of news.")]
           string searchText,
           CancellationToken cancellationToken)
        {
            // Returns up to 5 news items, with 2 as the minimal additional item count. The news
            // model's own Url is passed through unchanged.
            var news = (await _newsService.SuggestNewsAsync(
                    query: searchText,
                    top: 5,
                    minimalAdditionalItemCount: 2,
                    mainPage: true,
                    cancellationToken: cancellationToken))
                .ToList();

            CallData.Add($"{nameof(FindNewsAsync)}: '{searchText}', News: {news.Count}");
            News.AddRange(news);

            return news.Select(n => new ChatResult
            {
                Id = $"news-{n.Id}",
                Name = n.Name,
                Text = n.Description,
                Url = n.Url
            }).ToList();

        }

        [KernelFunction("find_my_assets")]
        [Description("Find and display the list of users assets that contain given search text.\r\nUse the returned content to answer the question about the user's assets.")]
        [return: Description("Returns the list of found assets.")]
        public async Task<List<ChatResult>> FindMyAssetsAsync(
            [Description("Search text to find assets. It will be used for full-text and semantic search of assets.")]
            string searchText,
            CancellationToken cancellationToken)
        {
            // Users without entrusted assets get an empty list at once. In that case no search
            // runs and nothing is added to Assets or CallData.
            bool haveAssets = await _objectsService.HaveAnyEntrustedAssets(cancellationToken);
            if (haveAssets == false)
            {
                return new List<ChatResult>();
            }

            var assets = (await _objectsService.SuggestMyAssetsAsync(
                    textToSearch: searchText,
                    top: 5,
                    minimalAdditionalItemCount: 2,
                    mainPage: true,
                    token: cancellationToken))
                .ToList();

            Assets.AddRange(assets);

            CallData.Add($"{nameof(FindMyAssetsAsync)}: '{searchText}', Assets: {assets.Count}");

            // Each suggestion is cast to AssetTileModel to reach the asset fields, so this code
            // depends on the service returning that concrete type. The fields are flattened into
            // labelled lines for the model to read.
            return assets.Select(a => 
                {
                    var asset = ((AssetTileModel)a);
                    return new ChatResult
                    {
                        Id = $"asset-{a.Id}",
                        Name = asset.Name,
                        Text = $"Class: {asset.Class}\r\nManufacturer: {asset.Manufacturer}\r\nModel: {asset.Model}\r\nPath: {asset.Path}\r\nValue: {asset.Value}",
                        Url = UrlHelper.Action("Index", "Objects", new { id = asset.Id })
                    };
                }).ToList();
        }

        /// <summary>
        /// Builds SQL condition text from the model's query and collects every problem instead of
        /// stopping at the first one. It returns null when there is nothing to filter, the joined
        /// conditions on success, or all errors joined with "; ".
        /// </summary>
        static async Task<ToolResult<string?>> BuildWhereConditionAsync(
            TicketQuery ticketQuery, 
            CancellationToken cancellationToken)
        {
            var conditions = new List<string>();
            var errors = new List<string>();

            // If ExtractNumber yields a positive number, the input is treated as a ticket id.
            // Otherwise it is matched as a substring of the message tag, with single quotes
            // doubled for the SQL literal. For example, O'Brien becomes O''Brien.
            if (!string.IsNullOrEmpty(ticketQuery.TicketTagOrNumber))
            {
                var ticketNumber = ticketQuery.TicketTagOrNumber.ExtractNumber();
                if (ticketNumber > 0)
                {
                    conditions.Add($"HDT.iHdTicketId = {ticketNumber}");
                }
                else
                {
                    var escapedText = ticketQuery.TicketTagOrNumber.Replace("'", "''");
                    conditions.Add($"HDT.sHdTicketMessageTag LIKE '%{escapedText}%'");
                }
            }

            var filters = ticketQuery.Filters ?? new List<TicketRecordFilter>();

            foreach (var filter in filters)
            {
                if (!ColumnMapping.TryGetValue(filter.Column, out var columnAlias))
                {
                    errors.Add($"Unsupported filter column: {filter.Column}");
                    continue;
                }

                // Boolean pseudo-columns accept only Eq with a value that GetBool can parse. Each
                // rejected filter adds an error and is skipped, so the other filters are still
                // checked.
                if (filter.Column is TicketFilterColumn.IsOpened or TicketFilterColumn.IsWaitingForApproval)
                {
                    if (filter.Operator != FilterOperator.Eq)
                    {
                        errors.Add($"{filter.Column} supports only operator {FilterOperator.Eq}");
                        continue;
                    }

                    var result = filter.Value.GetBool();
                    if (!result.Success)
                    {
                        errors.Add($"{filter.Column} supports only operator {FilterOperator.Eq} and boolean values 0, 1, true, false");
                        continue;
                    }

                    if (filter.Column == TicketFilterColumn.IsOpened)
                    {
                        // IsOpened true means the resolved date is still NULL, and false means it
                        // is set. IsWaitingForApproval is the reverse: true means an approval id
                        // is present.
                        var openedCondition = result.Value ? columnAlias + " IS NULL" : columnAlias + " IS NOT NULL";
                        conditions.Add(openedCondition);
                    }
                    else
                    {
                        var approvedCondition = result.Value ? columnAlias + " IS NOT NULL" : columnAlias + " IS NULL";
                        conditions.Add(approvedCondition);
                    }

                    continue;
                }

                // Requester and Solver with Eq or Neq compare by resolved person id instead of by
                // name text. Other operators on these columns, such as Contains, fall through to a
                // text match on the mapped name column.
                if (filter.Operator == FilterOperator.Eq || filter.Operator == FilterOperator.Neq)
                {
                    if (filter.Column == TicketFilterColumn.Requester || filter.Column == TicketFilterColumn.Solver)
                    {
                        ToolResult<int> personIdResult = await ResolvePersonIdAsync(filter.Value, cancellationToken);
                        if (personIdResult.Success)
                        {
                            // The name column from the mapping is replaced by the ticket's
                            // requester or solver person-id column. The resolved numeric id is
                            // inserted unquoted.
                            columnAlias = filter.Column == TicketFilterColumn.Requester ? "HDT.liHdTicketUserPersonId" : "HDT.liHdTicketSolverPersonId";
                            var condition = $"{columnAlias} {(filter.Operator == FilterOperator.Eq ? "=" : "!=")} {personIdResult.Value}";
                            conditions.Add(condition);
                        }
                        else
                        {
                            errors.Add($"Could not resolve person for {filter.Column}. {personIdResult.Error}");
                        }

                        continue;
                    }
                }

                // A null value becomes an empty string, and single quotes are doubled before the
                // value goes inside the SQL literals below.
                var value = (filter.Value ?? string.Empty).Replace("'", "''");

                // Comparison operators compare the value as a quoted literal. Contains wraps the
                // value in % on both sides and StartsWith appends one. For example, Contains
                // "James" on Requester gives PR.sPerson LIKE '%James%'.
                string? sqlCondition = filter.Operator switch
                {
                    FilterOperator.Eq => $"{columnAlias} = '{value}'",
                    FilterOperator.Neq => $"{columnAlias} != '{value}'",
                    FilterOperator.Gt => $"{columnAlias} > '{value}'",
                    FilterOperator.Lt => $"{columnAlias} < '{value}'",
                    FilterOperator.Gte => $"{columnAlias} >= '{value}'",
                    FilterOperator.Lte => $"{columnAlias} <= '{value}'",
                    FilterOperator.Contains => $"{columnAlias} LIKE '%{value}%'",
                    FilterOperator.StartsWith => $"{columnAlias} LIKE '{value}%'",
                    _ => null
                };

                // Operators outside the switch produce null and are dropped silently, without an
                // error.
                if (!string.IsNullOrEmpty(sqlCondition))
                {
                    conditions.Add(sqlCondition);
                }
            }

            // If any filter failed, the call fails even when other filters produced valid
            // conditions.
            if (errors.Count > 0)
            {
                var errorMessage = string.Join("; ", errors) ?? "";
                return ToolResult<string>.Fail(errorMessage);
            }

            // Conditions are joined with AND. For example, IsOpened=true plus Requester Eq "@me"
            // gives "HDT.dHdTicketResolved IS NULL AND HDT.liHdTicketUserPersonId = <current id>".
            var whereCondition = conditions.Count > 0
                ? string.Join(" AND ", conditions)
                : null;

            return ToolResult<string?>.Ok(whereCondition);
        }

        static async Task<ToolResult<int>> ResolvePersonIdAsync(string value, CancellationToken cancellationToken)
        {
            if (value == "@me")
            {
                return ToolResult<int>.Ok(PersonPrincipal.CurrentPersonId);
            }

            var results = (await tPerson.SuggestAsync(
                    value,
                    null,
                    false,
                    null,
                    cancellationToken,
                    true))
                .ToList();

            // Ambiguous or unknown names fail with a message meant for the model. In the ambiguous
            // case the message lists the candidates' display lines so a more specific name can be
            // requested.
            if (results.Count == 1)
            {
                return ToolResult<int>.Ok(results[0].PersonId);
            }
            else if (results.Count > 1)
            {
                var names = results.Select(p => p.DisplayLine1);
                var error = $"Multiple persons found for value '{value}': {string.Join(", ", names)}. Please provide a more specific value.";
                return ToolResult<int>.Fail(error);
            }
            else
            {
                return ToolResult<int>.Fail($"Could not resolve person for value '{value}'");
            }
        }

        /// <summary>
        /// Shared by ticket search and by the read-back after creation. It records tiles in Tickets
        /// or CreatedTickets according to isCreated, and returns model-facing results in the order
        /// the ticket service gives.
        /// </summary>
        async Task<List<ChatTicketResult>> GetTicketsAsync(
            string searchText,
            string? whereCondition,
            string? orderBy,
            int count,
            bool isCreated,
            CancellationToken cancellationToken)
        {
            var results = new List<ChatTicketResult>();

            // Semantic candidates are computed only when the text passes the semantic check and
            // vector search is enabled. Otherwise an empty id list is passed on.
            var useSemanticSearch = !searchText.IsBadForSemanticSearch() && _assistantActivationService.IsComputionOfSearchingVectorEnabled();
            var semanticSearch = useSemanticSearch
                ? await _ticketAIService.GetSimilarTicketsAsync(
                    searchText, 
                    PersonId,
                    MaxItemCount, 
                    Settings.SimilarTickets.SearchSimilarity,
                    cancellationToken)
                : null;

            List<int> semanticSuggestionIDs = semanticSearch?.Select(t => t.EntityId).ToList() ?? new List<int>();

            // The ticket service receives the text, the semantic candidate ids, the WHERE text,
            // the ORDER BY text and the limit together. How they are combined, and whether the
            // limit applies to the merged list, is decided there.
            var suggestions = (await _ticketService.GetSuggestionsAsync(
                    searchText: searchText,
                    similarTicketIds: semanticSuggestionIDs,
                    whereCondition: whereCondition,
                    orderBy: orderBy,
                    limit: count,
                    cancellationToken: cancellationToken))
                .ToList();

            // Rows come back untyped and are turned into tiles through GetTileFromDynamic. The
            // ticket id for the URL is read from the dynamic row, not from the tile.
            foreach (dynamic suggestion in suggestions)
            {
                TicketsTileModel model = TicketsTileModel.GetTileFromDynamic(suggestion);
                // Links are turned on so the tiles shown for the chat can be clicked through to
                // the ticket.
                model.DontUseHref = false;

                model.Url = UrlHelper.DefaultAction("Index", "Ticket", new { id = (object)suggestion.TicketId });

                if (isCreated)
                {
                    CreatedTickets.Add(model);
                }
                else
                {
                    Tickets.Add(model);
                }

                // The model sees only the summary fields, with an id of the form "ticket-{id}".
                // The full tile stays in the public lists for display.
                results.Add(new ChatTicketResult
                {
                    Id = $"ticket-{model.Id}",
                    Name = model.Name,
                    Tag = model.TicketProperties.RequestTag,
                    Requester = model.TicketProperties.Requester,
                    Service = model.TicketProperties.SectionName,
                    State = model.TicketProperties.State,
                    Url = model.Url
                });
            }
     
            return results;
        }
        #endregion
    }
}
