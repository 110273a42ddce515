using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Interfaces;

/// <summary>
/// Maps sections to the process ids attached to them.
/// </summary>
public interface IProcessesService
{
    /// <summary>
    /// Get ticket types by section ids
    /// </summary>
    /// <param name="sectionIds">Unique identifiers of sections</param>
    /// <returns>Collection of ticket types</returns>
    IEnumerable<int> GetBySectionIds(IEnumerable<int> sectionIds);
}
