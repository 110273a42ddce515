/*
 * Serves knowledge-base articles to the web app. It merges articles from the local repository with
 * articles from an external SharePoint source, which it reads through Microsoft Graph. The search
 * paths query the repository and, when IsExternalKnowledgeBaseActive holds, the external source,
 * then turn both into tile models. When the assistant allows vector computation, similarity-based
 * results are added to plain text matches. External calls use a Graph token obtained on behalf of
 * the current person, and the general external search logs its failures and returns an empty list
 * instead of throwing. Translation checking first detects and stores a missing article locale,
 * then requests a translation into the person's locale.
 */
using Mimerex.API;
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Repository;
using Mimerex.API.Internal;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.KnowledgeBase;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Models.SD;
using Mimerex.WebApp.Models.SD.Portal;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Resources;
using Azure;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Sites.Item;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.SemanticKernel.Embeddings;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;
using ExternalArticle = Mimerex.WebApp.Models.ExternalArticle;
using Article = Mimerex.API.SD.Article;
using UrlHelper = Mimerex.WebApp.Infrastructure.UrlHelper;
using ApplicationType = Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;

namespace Mimerex.WebApp.Service.SD
{
    public class KnowledgeBaseService : IKnowledgeBaseService
    {
        /// <summary>
        /// Repository for article queries, counts, locale updates and translation state. _property
        /// supplies the feature switches and the SharePoint path, which are read on every call.
        /// </summary>
        private IKnowledgeBaseRepository _r;
        private IPropertyRepository _property;

        public KnowledgeBaseService(IKnowledgeBaseRepository knowledgeBaseRepository, IPropertyRepository propertyRepository)
        {
            _r = knowledgeBaseRepository;
            _property = propertyRepository;
        }


        /// <summary>
        /// A zero service or person id returns 0 without touching the repository.
        /// </summary>
        public async Task<int> GetKnowledgeCountForSpecificServiceAsync(int serviceId, int personId, CancellationToken cancellationToken)
        {
            if (serviceId == 0 || personId == 0)
            {
                return 0;
            }

            return await _r.GetKnowledgeCountForSpecificServiceAsync(serviceId, personId, cancellationToken);
        }
        
        /// <summary>
        /// All four conditions must hold: the connector module is activated, the enabled flag is
        /// set, the SharePoint path is non-empty, and the current person comes from Azure AD. The
        /// last one matters because GetGraphApiToken acts on behalf of that person.
        /// </summary>
        public bool IsExternalKnowledgeBaseActive()
        {
            return Activation.IsModuleActivated(ModuleInfo.ModuleId.KnowledgeBaseSharepointConnector) &&
                   _property.KnowledgeBase_Sharepoint_Enabled.Value &&
                   !string.IsNullOrEmpty(_property.KnowledgeBase_Sharepoint_Path.Value) &&
                   PersonPrincipal.CurrentPerson.IsFromAad;
        }

        /// <summary>
        /// Blocks the calling thread until the async search finishes and returns its result.
        /// </summary>
        public IEnumerable<ExternalArticleModel> GetExternalKnowledgeArticles(ArticleSearchSetting settings)
        {
            return GetExternalKnowledgeArticlesAsync(settings).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Uses the supplied provider, or builds one from the current person's token. A null
        /// provider means no token could be obtained, and the method returns an empty list. Every
        /// exception is caught and turned into an empty result, including cancellation, so callers
        /// never see a failure from here.
        /// </summary>
        public async Task<IEnumerable<ExternalArticleModel>> GetExternalKnowledgeArticlesAsync(ArticleSearchSetting settings, BaseBearerTokenAuthenticationProvider? authenticationProvider = null, CancellationToken cancellationToken = default)
        {
            try
            {
                authenticationProvider ??= GetAuthenticationProvider();
                if (authenticationProvider == null)
                {
                    return Array.Empty<ExternalArticleModel>();
                }

                // The settings object is modified in place, so the provider stays attached for any
                // later search that reuses the same instance.
                settings.AuthenticationProvider = authenticationProvider;

                return await API.Common.ExternalArticle.SearchAsync(settings, cancellationToken);
            }
            catch (ODataError ex)
            {
                // A missing error object or code is reported as "UnknownError". Only
                // InvalidAuthenticationToken errors are left out of the diagnostics log.
                var exCode = ex.Error?.Code ?? "UnknownError";

                if (exCode != "InvalidAuthenticationToken")
                {
                    TenantDiagnosticsLog.Get().Info(ex, "Failed to get external articles for {personId}, {errorCode}", settings.PersonId, exCode);
                }
                return Array.Empty<ExternalArticleModel>();
            }
            catch (Exception ex)
            {
                TenantDiagnosticsLog.Get().Info(ex, "Failed to get external articles for {personId}, {sectionId}", settings.PersonId, settings.SectionId);
                return Array.Empty<ExternalArticleModel>();
            }
        }
        
        /// <summary>
        /// Returns (false, false) when the article does not exist or already matches the person's
        /// locale. A null article locale never equals a person locale, so such articles go on to
        /// detection.
        /// </summary>
        public KnowledgeTranslationCheckInfo IsKnowledgeBaseTranslated(int id)
        {
            var article = _r.GetById(id);

            int personLocaleId = PersonPrincipal.CurrentPerson.LocaleId();

            if (article is null || article.LocaleId == personLocaleId)
            {
                return new KnowledgeTranslationCheckInfo(false, false);
            }

            // Detects the language from the title and HTML body joined by a space, then persists
            // it so later checks skip detection. The detected locale may turn out to equal the
            // person's locale, which makes the second result false.
            if (article.LocaleId is null)
            {
                article.LocaleId = Translations.DetectLanguage(article.sArticle + " " + article.HtmlArticle);
                _r.UpdateLocaleId(article.iArticleId, article.LocaleId.Value);
            }

            // Translation is only requested when the repository reports the article is not fully
            // translated into the person's locale. The first result is then the success of that
            // attempt. For example, an article in locale 2 that is already translated for a locale
            // 1 reader yields (true, true).
            if (!_r.IsWholeArticleTranslated(id, personLocaleId))
            {
                bool isTranslated = Article.TranslateToLanguage(id, personLocaleId);

                return new KnowledgeTranslationCheckInfo(isTranslated, article.LocaleId != personLocaleId);
            }

            return new KnowledgeTranslationCheckInfo(true, article.LocaleId != personLocaleId);
        }

        public async Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, CancellationToken cancellationToken = default)
        {
            // Passes the current person, their locale and the automatic-translation flag, together
            // with the constant 31.
            var kbServices = await _r.GetBySectionIdAsync(sectionId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), _property.AutomaticContentTranslation_Enabled.Value, 31, cancellationToken);
            // Every returned tile is marked as knowledge with its icon hidden, so callers get
            // uniform knowledge tiles.
            foreach (var service in kbServices)
            {
                service.HideIcon = true;
                service.Type = TileType.Knowledge;
            }

            return kbServices;
        }

        public async Task<KnowledgeListModel> GetArticlesAsync(string expression, int personId,bool subordinateServices, int? sectionId, CancellationToken cancellationToken = default)
        {
            // The database and external searches run concurrently. Because WhenAll completes only
            // after both finish, reading .Result afterwards does not block; if either task faults,
            // WhenAll rethrows.
            var dbTask = ForkHelper.ForkAsync(() => GetDbArticlesAsync(expression, personId, sectionId, subordinateServices, cancellationToken));
            var externalTask = ForkHelper.ForkAsync(() => GetExternalArticlesResultAsync(expression, personId, sectionId, subordinateServices, cancellationToken));

            await Task.WhenAll(dbTask, externalTask);

            // Materialised once, because the external results are enumerated twice: once for
            // ExternalArticles and once for the appended tiles.
            var extLis = externalTask.Result.ToList();
            
            var model = new KnowledgeListModel() 
            {
                KnowledgeTiles = [.. dbTask.Result],
                ExternalArticles = [.. extLis.Select(a => new ExternalArticle 
                { 
                    Name = a.Name, 
                    Annotation = a.Annotation,
                    Modified = a.Modified, 
                    Url = a.Url
                })]
            };

            // External tiles get ids 0, 1, 2 and so on, which are positions in the external list
            // rather than database ids. IsExternal is what separates them from database tiles.
            int id = 0;
            foreach (var externalArticle in extLis)
            {
                model.KnowledgeTiles.Add(new BaseTileModel()
                {
                    Id = id,
                    Name = externalArticle.Name,
                    Description = externalArticle.Annotation,
                    Url = externalArticle.Url,
                    HideIcon = true,
                    IsExternal = true
                });
                ++id;
            } 

            return model;
        }

        /// <summary>
        /// Picks the repository search mode. With text and vector computation enabled, it uses
        /// either a database-side vector search, when DB semantic search is available, or a
        /// prefilter of assistant-similar article ids. Otherwise it runs a plain text or full-text
        /// search with a null vector, a null filter and 0 similarity.
        /// </summary>
        private async Task<List<BaseTileModel>> GetDbArticlesAsync(string searchText, int personId, int? sectionId, bool subordinateServices, CancellationToken cancellationToken)
        {
            tPerson person = PersonPrincipal.CurrentPerson;
            bool ftsEnabled = person.GetCachedFTSEnabled();

            int localeId = person.LocaleId();
            // Translation applies only to requester-only persons, and only when both the property
            // and the activation are on.
            bool translate = person.IsOnlyRequester() && _property.AutomaticContentTranslation_Enabled.Value && ActivationHelper.IsAutomaticContentTranslationActivated;

            float[] queryVector = null;
            string vectorFilterKnowledgeIds = null;
            var similarityPercent = 0.0;

            if (!string.IsNullOrWhiteSpace(searchText) && Assistant.IsComputionOfSearchingVectorEnabled())
            {
                similarityPercent = Assistant.GetSettings().SimilarKnowledges.SearchSimilarity;

                if (Assistant.IsDbSemanticSearchAvailable())
                {
                    (queryVector, var success) = Assistant.GetEmbedding(searchText, "Knowledge.Search", null);
                    // A failed embedding is discarded, so the repository receives no vector and
                    // falls back to text search.
                    if (!success)
                    {
                        queryVector = null;
                    }
                }
                else
                {
                    var results = await Assistant.GetSimilarArticlesAsync(searchText, personId, 5, null, cancellationToken);
                    // Ids are joined with commas: similar ids 4, 9 and 12 become "4,9,12". No
                    // matches gives an empty string, not null.
                    vectorFilterKnowledgeIds = string.Join(",", results.Select(r => r.EntityId));
                }
            }

            return _r.GetArticles(searchText, personId, subordinateServices, sectionId, ftsEnabled, localeId, translate, queryVector, vectorFilterKnowledgeIds, similarityPercent);
        }

        private async Task<IEnumerable<ExternalArticleModel>> GetExternalArticlesResultAsync(string searchText, int personId, int? sectionId, bool subordinateServices, CancellationToken cancellationToken)
        {
            // An inactive external source gives an empty list, so GetArticlesAsync still returns
            // the database results.
            if (!IsExternalKnowledgeBaseActive())
            {
                return [];
            }

            BaseBearerTokenAuthenticationProvider authenticationProvider;
            try
            {
                // If this returns null without throwing, the null passes through and
                // GetExternalKnowledgeArticlesAsync tries once more to build a provider before
                // giving up.
                authenticationProvider = GetAuthenticationProvider();
            }
            catch (Exception ex)
            {
                TenantDiagnosticsLog.Get().Info(ex, "Failed to get external articles for {personId}, {sectionId}", personId, sectionId);
                return [];
            }

            var settings = new ArticleSearchSetting()
            {
                SearchText = searchText,
                PersonId = personId,
                IncludeSubordinate = subordinateServices,
                SearchInRoot = (sectionId is null || sectionId.Value == 0),
                SectionId = sectionId,
                TopCount = 100,
            };

            var articles = await GetExternalKnowledgeArticlesAsync(settings, authenticationProvider, cancellationToken);

            // similar search - no text search
            if (!string.IsNullOrWhiteSpace(searchText) && Assistant.IsComputionOfSearchingVectorEnabled())
            {
                // Reuses the same settings object, switched to semantic mode with top 5, so the
                // text search above must run first.
                settings.IsSemanticSearch = true;
                settings.TopCount = 5;

                var similarArticles = await GetExternalKnowledgeArticlesAsync(settings, authenticationProvider, cancellationToken);

                // UnionBy keeps the first item for each URL. Text results therefore come first,
                // and semantic results with a URL already seen are dropped.
                articles = articles.UnionBy(similarArticles, a => a.Url);
            }

            return articles;
        }

        /// <summary>
        /// Builds suggestion rows from four lists: repository text matches, repository rows for
        /// assistant-similar ids, external text matches and external semantic matches. MergeItems
        /// combines them, and its boolean result controls the "+" count and the find-next row.
        /// </summary>
        public async Task<IEnumerable<BaseTileModel>> SuggestArticlesAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default)
        {
            int personId = PersonPrincipal.CurrentPersonId;
            int localeId = PersonPrincipal.CurrentPerson.LocaleId();
            bool ftsEnabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();

            var isSemanticSearchEnabled = Assistant.IsComputionOfSearchingVectorEnabled();
            var isExternalKnowledgeBaseActive = IsExternalKnowledgeBaseActive();

            List<KnowledgeSearchTileModel> items = new();
            List<KnowledgeSearchTileModel> similarDbItems = new();
            List<KnowledgeSearchTileModel> externalItems = new();
            List<KnowledgeSearchTileModel> similarExternalItems = new();

            // Asks for top + 1 rows so that one extra row can signal results beyond top.
            items.AddRange(await _r.SuggestArticlesAsync(query, top + 1, mainPage, ftsEnabled,personId, localeId, cancellationToken));
            if (isSemanticSearchEnabled && !string.IsNullOrEmpty(query))
            {
                var settings = Assistant.GetSettings();
                var similarEntities = await Assistant.GetSimilarArticlesAsync(query, personId, top, settings.SimilarKnowledges.SearchSimilarity, cancellationToken);
                if (similarEntities is not null && similarEntities.Any())
                {
                    var dbResults = await _r.SuggestArticlesByIdsAsync(similarEntities.Select(e => e.EntityId), localeId, cancellationToken);
                    // Repository rows for the similar ids are ordered using the similarity
                    // entities returned by the assistant.
                    similarDbItems = dbResults.GetSortedSimilarityList(similarEntities);
                }
            }

            if (isExternalKnowledgeBaseActive)
            {
                var externalSettings = new ArticleSearchSetting
                {
                    SearchText = query,
                    PersonId = PersonPrincipal.CurrentPersonId,
                    IncludeSubordinate = true,
                    SearchInRoot = true,
                    TopCount = top
                };

                // No cancellation token is passed here, so the external searches in this method
                // run to completion even if the request is cancelled.
                var externalKnowledges = await GetExternalKnowledgeArticlesAsync(externalSettings);
                var externalKnowledgesUrls = new HashSet<string>(externalKnowledges.Select(i => i.Url));

                externalItems.AddRange(externalKnowledges.Select(a => ExternalArticleToSearchTileModel(a)));

                if (isSemanticSearchEnabled)
                {
                    var similarSettings = Assistant.GetSettings();
                    var similarArticles = await GetExternalKnowledgeArticlesAsync(new ArticleSearchSetting
                    {
                        SearchText = query,
                        PersonId = PersonPrincipal.CurrentPersonId,
                        IsSemanticSearch = true,
                        IncludeSubordinate = true,
                        SearchInRoot = true,
                        TopCount = top,
                        SimilarityPercent = similarSettings.SimilarKnowledges.SearchSimilarity
                    });

                    // External semantic results whose URL already appeared among external text
                    // results are excluded.
                    similarExternalItems.AddRange(similarArticles.Where(a => !externalKnowledgesUrls.Contains(a.Url)).Select(a => ExternalArticleToSearchTileModel(a)));
                }
            }

            bool findNext = items.MergeItems(top, minimalAdditionalItemCount, similarDbItems, externalItems, similarExternalItems);

            var result = new List<BaseTileModel>();
            // No rows at all produces an empty list, with neither a header nor a find-next row.
            if (items.Count > 0)
            {
                if (!mainPage)
                {
                    result.Add(new SearchGroupNameModel()
                    {
                        RowType = SuggestionRowType.GroupName,
                        Name = Localization.Knowledges,
                        Count = findNext ? $"{top}+" : items.Count.ToString(),
                        Command = "selectTab('knowledges')"
                    });
                }

                // Up to top + 1 items are emitted. Database items get a Knowledge/Index URL built
                // from their id, while external items keep their own URL.
                foreach (var item in items.Take(top + 1))
                {
                    item.Url = item.IsExternal ? item.Url : UrlHelper.Action("Index", "Knowledge", new { id = item.Id });
                    item.HideIcon = mainPage;
                    result.Add(item);
                }

                if (!mainPage && findNext)
                {
                    result.Add(new SearchFindNextModel()
                    {
                        RowType = SuggestionRowType.FindNext,
                        Name = Localization.MoreResults,
                        Command = "selectTab('knowledges')"
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Maps an external article onto a search tile with the same fields used by the other
        /// external mappings.
        /// </summary>
        private static KnowledgeSearchTileModel ExternalArticleToSearchTileModel(ExternalArticleModel article)
        {
            return new KnowledgeSearchTileModel
            {
                Name = article.Name,
                Description = article.Annotation,
                Url = article.Url,
                Type = TileType.Knowledge,
                IsExternal = true
            };
        }

        /// <summary>
        /// ApplicationId is filled even when the URL cannot be parsed. SiteId is first looked up
        /// with the person's delegated token, then with the app-only client. Only a successful
        /// app-only lookup sets AccessGranted and replaces SiteId. Both attempts swallow errors, so
        /// the model carries whatever succeeded.
        /// </summary>
        public async Task<SharePointSitePermissionModel> GetSitePermissionModelAsync(string tenantId, string url, CancellationToken cancellationToken)
        {
            var app = AzureADHelper.GetApp(ApplicationType.KnowledgeBaseSharePoint, tenantId);

            var sitePermissionModel = new SharePointSitePermissionModel
            {
                ApplicationId = app.AppConfig.ClientId
            };

            if (url.ParseSharepointUrl(out var siteHostname, out var siteName, out var absolutePath))
            {
                try
                {
                    var authenticationProvider = GetAuthenticationProvider();
                    using var userGraphClient = new GraphServiceClient(authenticationProvider);

                    sitePermissionModel.SiteId = await GetSiteIdAsync(userGraphClient, siteHostname, siteName);
                }
                catch { }

                try
                {
                    using var graphClient = await CreateGraphApiClientAsync(tenantId);
                    if (graphClient != null)
                    {
                        var siteId = await GetSiteIdAsync(graphClient, siteHostname, siteName);
                        if (!string.IsNullOrEmpty(siteId))
                        {
                            sitePermissionModel.SiteId = siteId;
                            sitePermissionModel.AccessGranted = true;
                        }
                    }
                }
                catch { }
            }

            return sitePermissionModel;
        }

        /// <summary>
        /// Requests a client-credentials token for the Graph default scope and returns null when no
        /// access token comes back. A C# using statement accepts a null resource, so callers
        /// disposing a null client do not throw.
        /// </summary>
        private static async Task<GraphServiceClient> CreateGraphApiClientAsync(string tenantId)
        {
            var app = AzureADHelper.GetApp(ApplicationType.KnowledgeBaseSharePoint, tenantId);

            var tokenResult = await app.AcquireTokenForClient(["https://graph.microsoft.com/.default"]).ExecuteAsync();
            if (tokenResult is null || string.IsNullOrEmpty(tokenResult.AccessToken))
            {
                return null;
            }

            var tokenProvider = new TokenProvider(tokenResult.AccessToken);
            var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);
            return new GraphServiceClient(authProvider);
        }

        /// <summary>
        /// Returns null when no Graph token is available, which callers treat as "no external
        /// access".
        /// </summary>
        private static BaseBearerTokenAuthenticationProvider GetAuthenticationProvider()
        {
            var token = GetGraphApiToken();
            if (!string.IsNullOrEmpty(token))
            {
                var tokenProvider = new TokenProvider(token);
                return new BaseBearerTokenAuthenticationProvider(tokenProvider);
            }
            return null;
        }

        /// <summary>
        /// On-behalf-of flow. The person's stored token for scope "&lt;client id&gt;/.default" is
        /// exchanged for a Graph token. A missing stored token gives an empty string. Blocking on
        /// .Result wraps exchange failures in AggregateException, which the callers catch as a
        /// general Exception.
        /// </summary>
        private static string GetGraphApiToken()
        {
            var oboScope = AzureADHelper.GetClientId() + "/.default";
            var oboToken = UserToken.GetToken(PersonPrincipal.CurrentPersonId, oboScope);

            if (string.IsNullOrEmpty(oboToken))
            {
                return string.Empty;
            }

            var result = AzureADHelper.GetApp().AcquireTokenOnBehalfOf(["https://graph.microsoft.com/.default"],
                                                          new UserAssertion(oboToken)).ExecuteAsync().Result;

            return result.AccessToken;
        }

        /// <summary>
        /// Builds the Graph site key: the bare host when no site name is given, otherwise
        /// "host:/sites/team" for host "host" and site "team". A blank host, a null site or any
        /// exception gives an empty string.
        /// </summary>
        private static async Task<string> GetSiteIdAsync(GraphServiceClient client, string siteHostname, string siteName)
        {
            if (string.IsNullOrWhiteSpace(siteHostname))
            {
                return string.Empty;
            }

            try
            {
                var requestId = string.IsNullOrEmpty(siteName) ? siteHostname : siteHostname + ":/sites/" + siteName;
                var site = await client.Sites[requestId].GetAsync();

                return site?.Id ?? string.Empty;
            }
            catch
            {
            }

            return string.Empty;
        }

        public async Task<IEnumerable<BaseTileModel>> GetCombinedArticlesByServiceIdAsync(int serviceId, PortalBlockResponse response = PortalBlockResponse.PartialView, CancellationToken cancellationToken = default)
        {
            // The partial view asks the external source for 4 articles; every other response mode
            // passes 0.
            int topCount = response == PortalBlockResponse.PartialView ? 4 : 0;

            // db KB articles
            var dbkb = await GetBySectionIdAsync(serviceId, cancellationToken);
            var resultArticles = new List<BaseTileModel>(dbkb);

            // external KB articles
            if (IsExternalKnowledgeBaseActive())
            {
                var externalArticles = await GetExternalKnowledgeArticlesAsync(new ArticleSearchSetting
                {
                    SearchText = string.Empty,
                    PersonId = PersonPrincipal.CurrentPersonId,
                    SectionId = serviceId,
                    TopCount = topCount
                }, cancellationToken: cancellationToken);

                var externalKB = externalArticles.Select(article => new BaseTileModel
                {
                    Name = article.Name,
                    Description = article.Annotation,
                    Url = article.Url,
                    Type = TileType.Knowledge,
                    HideIcon = true,
                    IsExternal = true,
                }).ToList();

                // Without external articles, the database tiles are returned unchanged and in
                // their original order.
                if (externalKB.Count == 0)
                {
                    return resultArticles;
                }

                // The first three slots are shared between sources. With 3 or more database tiles,
                // 2 go first and 1 external tile follows; otherwise all database tiles go first
                // and external tiles fill the remaining slots. For example, 5 database and 4
                // external tiles give 2 database, then 1 external, then the remaining 3 database
                // and 3 external.
                int dbEntriesCount = dbkb.Count() >= 3 ? 2 : dbkb.Count();
                int externalEntriesCount = 3 - dbEntriesCount;

                // Built before the limited list so that every tile from both sources appears
                // exactly once: the leading slots come first and the leftovers follow.
                var overflow = dbkb.Skip(dbEntriesCount).Concat(externalKB.Skip(externalEntriesCount));

                var limited = new List<BaseTileModel>();
                limited.AddRange(dbkb.Take(dbEntriesCount));
                limited.AddRange(externalKB.Take(externalEntriesCount));
                limited.AddRange(overflow);

                resultArticles = limited;
            }

            return resultArticles;
        }
    }
}
