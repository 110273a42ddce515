using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Article;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.Entra;
using Mimerex.WebApp.Models.KnowledgeBase;
using Mimerex.WebApp.Models.SD.Portal;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// Knowledge base articles for the portal, covering internal articles, external articles and
/// SharePoint site permissions.
/// </summary>
public interface IKnowledgeBaseService
{
    /// <summary>
    /// Returns articles by sectionId
    /// </summary>
    /// <param name="sectionId">Section id</param>
    /// <returns></returns>
    Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns articles by service id
    /// </summary>
    /// <param name="serviceId">Service id</param>
    /// <param name="response">Response type</param>
    /// <returns></returns>
    Task<IEnumerable<BaseTileModel>> GetCombinedArticlesByServiceIdAsync(int serviceId, PortalBlockResponse response = PortalBlockResponse.PartialView, CancellationToken cancellationToken = default);

    /// <summary>
    /// Suggests articles that match the query, returning at most top items. The minimal additional
    /// count and the main page flag shape the result for portal search.
    /// </summary>
    Task<IEnumerable<BaseTileModel>> SuggestArticlesAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default);
  
    /// <summary>
    /// Checks whether knowledge base article is translated, return count of untranslated fields
    /// </summary>
    /// <param name="id">Knowledge base article id</param>
    /// <returns>KnowledgeTranslationCheckInfo</returns>
    KnowledgeTranslationCheckInfo IsKnowledgeBaseTranslated(int id);

    /// <summary>
    /// Loads SharePointSitePermissionModel
    /// </summary>
    /// <param name="tenantId">API tenantId</param>
    /// <param name="url">SharePoint site Url</param>
    /// <returns></returns>
    Task<SharePointSitePermissionModel> GetSitePermissionModelAsync(string tenantId, string url, CancellationToken cancellationToken);

    /// <summary>
    /// Returns External Articles
    /// </summary>
    /// <param name="settings">Filtering settings</param>
    /// <param name="authenticationProvider"> Authentication provider</param>
    /// <returns>External articles</returns>
    Task<IEnumerable<ExternalArticleModel>> GetExternalKnowledgeArticlesAsync(ArticleSearchSetting settings, BaseBearerTokenAuthenticationProvider authenticationProvider = null, CancellationToken cancellationToken = default);    
    /// <summary>
    /// Reports whether an external knowledge base is active.
    /// </summary>
    bool IsExternalKnowledgeBaseActive();

    /// <summary>
    /// Synchronous counterpart of GetExternalKnowledgeArticlesAsync. It has no authentication
    /// provider parameter.
    /// </summary>
    IEnumerable<ExternalArticleModel> GetExternalKnowledgeArticles(ArticleSearchSetting settings);
    /// <summary>
    /// Lists articles matching the expression for the person. A null sectionId means no section
    /// filter is passed, and subordinateServices controls whether child services are searched too.
    /// </summary>
    Task<KnowledgeListModel> GetArticlesAsync(string expression, int personId, bool subordinateServices, int? sectionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts the knowledge articles for one service as seen by the given person.
    /// </summary>
    Task<int> GetKnowledgeCountForSpecificServiceAsync(int serviceId, int personId, CancellationToken cancellationToken);
}
