/*
 * Edits a column's values as a tree in two asynchronous calls: reordering from WbTreeModel swaps,
 * and moving a node to a new parent id that may be null.
 */
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Service.Common.CustomFields.Interfaces
{
    public interface IColumnValueService
    {
        Task SwapOrdersAsync(int columnId, List<WbTreeModel> swaps, CancellationToken cancellationToken);
        Task ChangeLevelAsync(int columnId, int nodeId, int? newParentId, CancellationToken cancellationToken);
    }
}
