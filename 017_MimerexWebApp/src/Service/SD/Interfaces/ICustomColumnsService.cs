using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// Source of the custom columns a ticket can carry. When excludeIds is left null, nothing is
/// excluded.
/// </summary>
public interface ICustomColumnsService
{
    /// <summary>
    /// Returns all ticket custom columns
    /// </summary>
    /// <arg name="excludeIds">Excluded items ids</arg>
    /// <returns>Collection of tColumn items</returns>
    IEnumerable<tColumn> GetAllTicketCustomColumns(IEnumerable<int> excludeIds = null);
}
