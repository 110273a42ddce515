using Mimerex.API.Internal;
using Mimerex.Global.Performance.Models;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Forwards subsampling checks and record creation to the static Performance API.
    /// </summary>
    public class PerformanceService : ServiceBase, IPerformanceService
    {
        public PerformanceService(ILogger<PerformanceService> logger) : base(logger)
        {
        }

        /// <summary>
        /// Determines whether a performance record should be written for an operation with the specified name using the subsampling settings defined in Admin Tool.
        /// </summary>
        /// <param name="operationName">The name of the operation to check against subsampling.</param>
        public bool ShouldWriteRecord(string operationName)
        {
            // The name and type overloads may sample differently; use the one that matches how the
            // operation is configured.
            return Performance.ShouldWriteRecord(operationName);
        }

        /// <summary>
        /// Determines whether a performance record should be written for an operation with the specified type using the subsampling settings defined in Admin Tool.
        /// </summary>
        /// <param name="operationType">The type of the operation.</param>
        public bool ShouldWriteRecord(AppOperation.OperationType operationType)
        {
            // Each call asks the subsampling settings again, so callers should check before
            // building record data.
            return Performance.ShouldWriteRecord(operationType);
        }

        /// <summary>
        /// Creates performance record using the provided parameters and adds it to the performance data records
        /// </summary>
        /// <param name="operationType">Type operation that was performed</param>
        /// <param name="appOperationData">Actions performed during operation</param>
        /// <param name="operationStart">When was the operation started</param>
        /// <param name="serverDuration">How long did the execution take on Server (in miliseconds)</param>
        /// <param name="clientDuration">How long did the execution take on Client (in miliseconds) (used for joined records)</param>
        /// <param name="personId">Person id that performed the operation</param>
        public void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, System.DateTime operationStart, Stopwatch serverDuration = null, Stopwatch clientDuration = null, int? personId = null)
        {
            // The Stopwatch overload: either duration may be null, and a null stopwatch means no
            // duration is recorded for that side.
            Performance.CreateAndAddPerfRecord(operationType, appOperationData, operationStart, serverDuration, clientDuration, personId);
        }

        /// <summary>
        /// Creates performance record using the provided parameters and adds it to the performance data records
        /// </summary>
        /// <param name="operationType">Type operation that was performed</param>
        /// <param name="appOperationData">Actions performed during operation</param>
        /// <param name="operationStart">When was the operation started</param>
        /// <param name="serverDuration">How long did the execution take on Server (in miliseconds)</param>
        /// <param name="clientDuration">How long did the execution take on Client (in miliseconds) (used for joined records)</param>
        /// <param name="personId">Person id that performed the operation</param>
        public void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, System.DateTime operationStart, float serverDuration = 0f, float clientDuration = 0f, int? personId = null)
        {
            // The float overload: durations are in milliseconds, and zero is the default meaning
            // none was given. A call that leaves both durations out is ambiguous with the
            // Stopwatch overload and will not compile.
            Performance.CreateAndAddPerfRecord(operationType, appOperationData, operationStart, serverDuration, clientDuration, personId);
        }
    }
}
