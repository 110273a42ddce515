using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// Stores one search log record.
/// </summary>
public interface ISearchLogService
{
    /// <summary>
    /// Create search log
    /// </summary>
    /// <param name="searchLogModel">SearchLog model</param>
    void Create(SearchLog searchLogModel);
}
