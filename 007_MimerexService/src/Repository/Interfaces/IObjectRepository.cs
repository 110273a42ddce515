using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    /// <summary>
    /// Data access for objects: picks objects for vector computation and writes object history to
    /// tblLog.
    /// </summary>
    internal interface IObjectRepository
    {
        /// <summary>
        /// Retrieves IDs of objects needing vector computation, prioritizing recently updated items.
        /// </summary>
        /// <param name="count">Maximum number of objects to fetch.</param>
        /// <returns>A list of object IDs.</returns>
        Task<IEnumerable<int>> GetObjectIdsForVectorComputationAsync(int count, CancellationToken cancellationToken);

        /// <summary>
        /// Inserts a record into the tblLog table.
        /// </summary>
        /// <param name="log">The record to insert into the tblLog table.</param>
        void InsertIntoObjectLog(tblLog log);
    }
}
