using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.SD.News;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// News items shown as tiles in the portal, plus news detail.
/// </summary>
public interface INewsService
{
    /// <summary>
    /// Get news by section id
    /// </summary>
    /// <param name="sectionId">Uniqu identifier of section</param>
    /// <returns>Collection of BaseTileModel</returns>
    Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get news datatil by id
    /// </summary>
    /// <param name="id">Unique identifier of message</param>
    /// <returns>News detail model</returns>
    NewsDetailModel GetNewsDetail(int? id, int? providerId = null);

    /// <summary>
    /// Suggests news that matches the query, returning at most top items, in the same way as the
    /// article and service suggestions.
    /// </summary>
    Task<IEnumerable<BaseTileModel>> SuggestNewsAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default);
}
