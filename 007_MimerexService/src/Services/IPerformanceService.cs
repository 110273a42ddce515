using Mimerex.Global.Performance.Models;
using System;
using System.Diagnostics;

namespace Mimerex.Service.Services
{
    /// <summary>
    /// Interface for Service Performance service
    /// </summary>
    public interface IPerformanceService
    {
        /// <summary>
        /// Gets whether the operation's performance should be written to Windows log, if its name is <paramref name="operationName"/>.
        /// </summary>
        /// <param name="operationName">The operation to be checked.</param>
        /// <returns>Returns true if operation performance should be written, false otherwise.</returns>
        bool ShouldWriteRecord(string operationName);

        /// <summary>
        /// Gets whether the operation's performance should be written to Windows log, if its type is <paramref name="operationType"/>.
        /// </summary>
        /// <param name="operationType">The operation type to be checked.</param>
        /// <returns>Returns true if operation performance should be written, false otherwise.</returns>
        bool ShouldWriteRecord(AppOperation.OperationType operationType);

        /// <summary>
        /// Creates a performance record for operation, and adds it to the performance data.
        /// </summary>
        /// <param name="operationType">The performed operation.</param>
        /// <param name="appOperationData">The additional operation parameters needed for performance record.</param>
        /// <param name="operationStart">The operation start time.</param>
        /// <param name="serverDuration">The server duration of the operation.</param>
        /// <param name="clientDuration">The client duration of the operation.</param>
        /// <param name="personId">The ID of the Person who is performing the operation.</param>
        void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, DateTime operationStart,
                                    Stopwatch serverDuration = null, Stopwatch clientDuration = null, int? personId = null);
    }
}
