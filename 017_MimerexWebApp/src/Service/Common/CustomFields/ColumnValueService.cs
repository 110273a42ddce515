/*
 * Reorders and reparents the values of a list column inside one database transaction. Each public
 * method gets the ambient connection scope, begins a transaction, has the repository change the
 * rows, runs the static tColumnValue recalculations for the whole column, and then commits. If any
 * step throws, CommitTransaction is not reached.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.CustomFields.Interfaces;
using Mimerex.WebApp.Service.Common.CustomFields.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.Common.CustomFields;

/// <summary>
/// Implements business logic for list column value tree reordering within a transaction.
/// </summary>
public class ColumnValueService : IColumnValueService
{
    private readonly IColumnValueRepository _columnValueRepository;

    public ColumnValueService(IColumnValueRepository columnValueRepository)
    {
        _columnValueRepository = columnValueRepository;
    }

    public async Task SwapOrdersAsync(
        int columnId,
        List<WbTreeModel> swaps,
        CancellationToken cancellationToken)
    {
        // Exactly two nodes are required; a null list or any other count returns quietly, before
        // any transaction is opened.
        if (swaps?.Count != 2) return;

        using var scopeInfo = ConnectionScope.Get();
        scopeInfo.BeginTransaction();

        // Only each node's data id and order go to the repository, as (id, order) pairs in list
        // order.
        var swapTuples = swaps.Select(cv => (cv.data.id, cv.data.order));
        await _columnValueRepository.SwapOrdersAsync(swapTuples, cancellationToken);

        // Call legacy model's order update method.
        tColumnValue.UpdateOrder(columnId);

        scopeInfo.CommitTransaction();
    }

    public async Task ChangeLevelAsync(
        int columnId,
        int nodeId,
        int? newParentId,
        CancellationToken cancellationToken)
    {
        using var scopeInfo = ConnectionScope.Get();
        scopeInfo.BeginTransaction();

        await _columnValueRepository.ChangeLevelAsync(nodeId, newParentId, cancellationToken);

        // Call legacy model's order and path update methods.
        tColumnValue.UpdateOrder(columnId);
        // Order is recalculated first and paths second, both across the whole column, since moving
        // one node under a new parent changes its position and path.
        tColumnValue.UpdateColumnValuePath(columnId);

        scopeInfo.CommitTransaction();
    }
}
