/*
 * Exposes search functions that a Semantic Kernel model can call to answer a chat message with
 * knowledge base articles, Service Desk tickets, services, news and the user's assets. Each
 * function returns small ChatResult or ChatTicketResult items for the model. It also appends
 * fuller tile models to the matching public list, so those lists gather results from every call
 * made on one instance and can be read once the chat turn ends. PersonId should be set before the
 * functions run, because the article and ticket searches are scoped by it. Keyword or full-text
 * lookups are merged with vector similarity searches when vector computation is enabled, and the
 * assistant settings are loaded once and then cached.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Chatbot;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Service.SD.Interfaces;
using Microsoft.SemanticKernel;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Orchestration
{
    public class MimerexKernelPlugin
    {
        private IArticleAIService _articleAIService;
        private IAssistantActivationService _assistantActivationService;
        private IAssistantSettingsService _assistantSettingsService;
        private INewsService _newsService;
        private IKnowledgeBaseService _knowledgeBaseService;
        private IObjectsService _objectsService;
        private ISectionService _sectionService;
        private ITicketAIService _ticketAIService;
        private IKnowledgeBaseRepository _knowledgeBaseRepository;
        private IPropertyRepository _propertyRepository;

        /// <summary>
        /// The limit is passed to each separate lookup, not applied to merged results, so a
        /// function that merges several lookups can return more than this many items.
        /// </summary>
        const int MaxItemCount = 5;

        public MimerexKernelPlugin(
            IArticleAIService articleAIService,
            IAssistantActivationService assistantActivationService,
            IAssistantSettingsService assistantSettingsService,
            INewsService newsService,
            IKnowledgeBaseService knowledgeBaseService,
            IObjectsService objectsService,
            ISectionService sectionService,
            ITicketAIService ticketAIService,
            IKnowledgeBaseRepository knowledgeBaseRepository,
            IPropertyRepository propertyRepository)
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

            // The lists start empty and only grow. Nothing in this class clears them, so calling a
            // function twice adds its tiles twice.
            Assets = new List<BaseTileModel>();
            Articles = new List<KnowledgeTile>();
            Tickets = new List<BaseTileModel>();
            Services = new List<BaseTileModel>();
            News = new List<BaseTileModel>();
        }

        private AssistantSettings? _settings;
        /// <summary>
        /// Loads the settings on first access and reuses them after that. If GetSettings returns
        /// null, the next access calls it again.
        /// </summary>
        private AssistantSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = _assistantSettingsService.GetSettings();
                }
                return _settings;
            }
        }

        /// <summary>
        /// Used to scope the similarity and suggestion searches. It stays 0 if the caller never
        /// sets it.
        /// </summary>
        public int PersonId { get; set; }

        public List<BaseTileModel> Assets { get; set; }
        public List<KnowledgeTile> Articles { get; set; }
        public List<BaseTileModel> Tickets { get; set; }
        public List<BaseTileModel> Services { get; set; }
        public List<BaseTileModel> News { get; set; }

        [KernelFunction("get_knowledge_base_articles"), Description("Gets a list of articles from the knowledge base to answer the question")]
        [return: Description("List of articles from the knowledge base. Use the Name and Id to display links to articles in the answer.")]
        public async Task<List<ChatResult>> GetKnowledgeBaseArticlesAsync(
            string question, CancellationToken cancellationToken)
        {
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var existsFts = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();
            var articleIds = new List<int>();
            // Keyword and full-text suggestions come first. Vector matches are added after them
            // only when vector computation is enabled, filtered by the configured similarity
            // threshold.
            var similarKnowledge = await _knowledgeBaseRepository.SuggestArticlesAsync(question, MaxItemCount, false, existsFts, PersonId, localeId, cancellationToken);
            articleIds.AddRange(similarKnowledge.Select(a => a.Id));

            if (_assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                var similarArticles = await _articleAIService.GetSimilarArticlesAsync(question, PersonId, MaxItemCount, Settings.SimilarKnowledges.SearchSimilarity, cancellationToken);
                articleIds.AddRange(similarArticles.Select(a => a.EntityId));
            }

            // Both sources can return the same article. For example, keyword ids [3,7] and vector
            // ids [7,9] become [3,7,9], so GetByIds gets each id once.
            articleIds = articleIds.Distinct().ToList();

            var articles = _knowledgeBaseRepository.GetByIds(articleIds);
            // Internal article tiles are added before any external ones, which come later in this
            // method.
            Articles.AddRange(articles.Select(a => new KnowledgeTile { Id = a.iArticleId, Name = a.sArticle}));

            var result = articles.Select(a => new ChatResult()
            {
                Name = a.sArticle,
                Text = string.IsNullOrEmpty(a.HtmlArticle) ? a.mArticle : a.HtmlArticle.StripHtml(),
                Url = UrlHelper.DefaultAction("Index", "Knowledge", new { id = a.iArticleId})
            }).ToList();

            // External article search runs only when its property is enabled. Otherwise the answer
            // contains internal articles only.
            if (!_propertyRepository.KnowledgeBase_Sharepoint_Enabled.Value)
            {
                return result;
            }

            ////Sharepoint external articles
            var searchSettings = new ArticleSearchSetting
            {
                SearchText = question,
                PersonId = PersonId,
                SearchInRoot = true,
                IsSemanticSearch = false,
                SimilarityPercent = Settings.SimilarKnowledges.SearchSimilarity
            };
            var similarExternalArticles = new List<ExternalArticleModel>();
            // The same settings object is reused. The first search is non-semantic; when vectors
            // are enabled, the object is changed to semantic and a second search runs. The order
            // matters because the object itself is changed.
            similarExternalArticles.AddRange(await _knowledgeBaseService.GetExternalKnowledgeArticlesAsync(searchSettings, cancellationToken: cancellationToken));
            if (_assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                searchSettings.IsSemanticSearch = true;
                similarExternalArticles.AddRange(await _knowledgeBaseService.GetExternalKnowledgeArticlesAsync(searchSettings, cancellationToken: cancellationToken));
            }

            // Duplicates are removed by Url and the first occurrence is kept, so a result from the
            // non-semantic search wins over the same result from the semantic one.
            similarExternalArticles = similarExternalArticles.DistinctBy(a => a.Url).ToList();
            // Spaces become %20 so links stay usable: "a b.docx" becomes "a%20b.docx". A null Url
            // stays null.
            similarExternalArticles.ForEach(a => a.Url = a.Url?.Replace(" ", "%20"));
            result.AddRange(similarExternalArticles.Select(a => new ChatResult
            {
                Name = a.Name,
                Text = a.Text,
                Url = a.Url
            }));

            // An external article's id is text, not a tile id; its tile opens by its Url.
            Articles.AddRange(similarExternalArticles.Select(a => new KnowledgeTile
            {
                Name = a.Name,
                Text = a.Text,
                Url = a.Url
            }));

            return result;
        }

        [KernelFunction("find_tickets"), Description("Find and display the list of tickets in Service Desk that contain given search text")]
        [return: Description("Returns the list of found tickets.")]
        public async Task<List<ChatTicketResult>> FindTicketsAsync(
            [Description("Search terms retrieved from the user message to find tickets.")] string searchText,
            [Description("This flag is set to true to filter only tickets, where the current user is requester and that are described as 'my tickets' by the user.")] bool onlyRequesterTickets,
            CancellationToken cancellationToken)
        {
            // Restricts results to tickets whose requester matches the @personId parameter. With
            // the flag off, no extra condition is added.
            string? whereCondition = onlyRequesterTickets ? "HDT.liHdTicketUserPersonId = @personId" : null;

            var result = await GetTicketsAsync(searchText, whereCondition, cancellationToken);

            return result;
        }

        [KernelFunction("find_ticket_by_tag"), Description("Show the ticket detail that is specified by a string tag that contains letters and number or only number of ticket.")]
        [return: Description("Returns the found ticket or null if not found.")]
        public async Task<ChatTicketResult?> FindTicketByTagAsync(
            string ticketTag,
            CancellationToken cancellationToken)
        {
            // Takes the first run of digits from the tag, so "REQ-00123" gives 123. A result of 0
            // (no digits, an empty tag, "0" or an overflow) returns null without running a query.
            var ticketId = ExtractNumber(ticketTag);
            if (ticketId == 0)
            {
                return null;
            }

            // ticketId is an int, so only digits go into this condition.
            string? whereCondition = $"HDT.iHdTicketId = {ticketId}";

            // Empty search text leaves the id condition as the only filter and also skips the
            // similarity search in GetTicketsAsync.
            var tickets = await GetTicketsAsync(string.Empty, whereCondition, cancellationToken);

            return tickets.FirstOrDefault();
        }

        private async Task<List<ChatTicketResult>> GetTicketsAsync(
            string searchText,
            string? whereCondition,
            CancellationToken cancellationToken)
        {
            var result = new List<ChatTicketResult>();

            // Rows come back as dynamic objects. Their ids are kept in a set so that similarity
            // matches can skip tickets already found.
            var tickets = (await tHdTicket.TicketSuggestionAsync(searchText, whereCondition, cancellationToken: cancellationToken)).ToList<dynamic>();
            var ticketIds = tickets.Select(t => t.TicketId).ToHashSet();

            List<SimilarEntityResult>? similarTickets = null;
            // The vector search needs non-blank text and vector computation enabled. In every
            // other case only the first query's tickets are used.
            if (!string.IsNullOrWhiteSpace(searchText) && _assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                similarTickets = (await _ticketAIService.GetSimilarTicketsAsync(searchText, PersonId, MaxItemCount, Settings.SimilarTickets.SearchSimilarity, cancellationToken)).ToList();
            }

            if (similarTickets?.Count > 0)
            {
                // Only tickets not yet found are fetched. For example, keyword ids {4,8} and
                // similar ids {8,15} lead to fetching 15 alone.
                var similarIds = similarTickets.Where(t => !ticketIds.Contains(t.EntityId)).Select(t => t.EntityId).ToList();
                if (similarIds.Count > 0)
                {
                    var similarWhereCondition = $"HDT.iHdTicketId IN ({string.Join(",", similarIds)})";
                    // The id list is joined to the caller's condition with AND, so the requester
                    // restriction also applies to similar tickets.
                    whereCondition = (string.IsNullOrEmpty(whereCondition)) ? similarWhereCondition : $"{similarWhereCondition} AND {whereCondition}";

                    // Empty search text lets the id list and the caller's condition alone choose
                    // the rows added here.
                    var similarTicketsResult = await tHdTicket.TicketSuggestionAsync(string.Empty, whereCondition, cancellationToken: cancellationToken);
                    tickets.AddRange(similarTicketsResult);
                }
            }

            foreach (var ticket in tickets)
            {
                // Each ticket row becomes a tile that links to its ticket page. DontUseHref is set
                // to false so that the link is used.
                TicketsTileModel tile = TicketsTileModel.GetTileFromDynamic(ticket);
                tile.DontUseHref = false;
                tile.Url = UrlHelper.DefaultAction("Index", "Ticket", new { id = ticket.TicketId});

                Tickets.Add(tile);

                // The model gets a short summary built from the tile's ticket properties and the
                // same Url as the tile.
                result.Add(new ChatTicketResult()
                {
                    Name = tile.Name,
                    Tag = tile.TicketProperties.RequestTag,
                    Requester = tile.TicketProperties.Requester,
                    Service = tile.TicketProperties.SectionName,
                    State = tile.TicketProperties.State,
                    Url = tile.Url
                });
            }

            return result;
        }

        /// <summary>
        /// Returns the first run of digits as an int, or 0 when the input is empty or has no
        /// digits. When TryParse fails on a value beyond int.MaxValue, such as "12345678901", the
        /// result is also 0.
        /// </summary>
        private static int ExtractNumber(string? input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            var match = Regex.Match(input, @"\d+");
            if (match.Success)
            {
                int.TryParse(match.Value, out var number);
                return number;
            }

            return 0;
        }

        [KernelFunction("find_services"), Description("Find and display the list of services in Service Desk that contain given search text")]
        [return: Description("Returns the list of found services.")]
        public async Task<List<ChatResult>> FindServicesAsync(string searchText, CancellationToken cancellationToken)
        {
            // The service tiles are added to Services as they are. Each result links to the portal
            // filtered by that service's id.
            var services = await _sectionService.SuggestServicesForRequesterAsync(searchText, MaxItemCount, 2, true, cancellationToken);
            Services.AddRange(services);
            return services.Select(s => new ChatResult()
            {
                Name = s.Name,
                Text = s.Description,
                Url = UrlHelper.Action("Index", "Portal", new { serviceId = s.Id })
            }).ToList();
        }

        [KernelFunction("find_news"), Description("Find and display the list of news in Service Desk that contain given search text")]
        [return: Description("Returns the list of found news.")]
        public async Task<List<ChatResult>> FindNewsAsync(string searchText, CancellationToken cancellationToken)
        {
            // News items keep their own Url, unlike services and articles, whose links are built
            // here.
            var news = await _newsService.SuggestNewsAsync(searchText, MaxItemCount, 2, true, cancellationToken);
            News.AddRange(news);
            return news.Select(n => new ChatResult()
            {
                Name = n.Name,
                Text = n.Description,
                Url = n.Url
            }).ToList();
        }

        [KernelFunction("find_my_assets"), Description("Find and display the list of users assets that contain given search text")]
        [return: Description("Returns the list of found assets.")]
        public async Task<List<ChatResult>> FindMyAssetsAsync(string searchText, CancellationToken cancellationToken)
        {
            // When the user has no entrusted assets, the method returns an empty list without
            // searching, and Assets stays unchanged.
            var isEntrusted = await _objectsService.HaveAnyEntrustedAssets(cancellationToken);
            if (!isEntrusted)
            {
                return new List<ChatResult>();
            }

            var assets = await _objectsService.SuggestMyAssetsAsync(searchText, MaxItemCount, 2, true, cancellationToken);
            Assets.AddRange(assets);

            return assets.Select(a =>
             {
                 // The cast expects every suggested item to be an AssetTileModel. Any other tile
                 // type throws InvalidCastException at this point.
                 var asset = (AssetTileModel)a;
                 return new ChatResult()
                 {
                     Name = asset.Name,
                     Text = $"Class: {asset.Class}\r\nManufacturer: {asset.Manufacturer}\r\nModel: {asset.Model}\r\nPath: {asset.Path}\r\nValue: {asset.Value}",
                     Url = UrlHelper.Action("Index", "Objects", new { id = asset.Id })
                 };
             }).ToList();
        }
    }
}
