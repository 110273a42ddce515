/*
 * Declares async reordering of column values through (id, orderTo) swaps and moving a node under a
 * new parent, which may be null.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.Common.CustomFields.Interfaces;

public interface IColumnValueRepository
{
    Task SwapOrdersAsync(IEnumerable<(int id, int orderTo)> swaps, CancellationToken cancellationToken);

    Task ChangeLevelAsync( int nodeId, int? newParentId, CancellationToken cancellationToken);
}
