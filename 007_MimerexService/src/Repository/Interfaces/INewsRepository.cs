/*
 * Declares a single news query that returns news IDs for vector calculation, capped by count.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    internal interface INewsRepository
    {
        Task<IEnumerable<int>> GetNewsIdsToCalculateVectorsAsync(int count, CancellationToken cancellationToken);
    }
}
