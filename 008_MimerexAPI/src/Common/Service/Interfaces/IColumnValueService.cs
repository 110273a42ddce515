/*
 * Reads column values: the default impact, urgency and priority, one value by id, and a column's
 * localized values with an optional locale id. It also deletes a value asynchronously.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IColumnValueService
{
    tColumnValue GetDefaultImpact();
    tColumnValue GetDefaultUrgency();
    tColumnValue GetDefaultPriority();
    tColumnValue Get(int columnValueId);
    IEnumerable<vColumnValueLoc> LocalizedValues(int columnId, int? localeId = null);
    Task DeleteColumnValueAsync(int columnId, int columnValueId, CancellationToken cancellationToken);
}
