/*
 * Decides whether a performance record should be written for an operation, identified by name or
 * by type, and creates and adds such records. The two overloads differ in how durations are
 * passed: as optional Stopwatch instances or as floats defaulting to 0.
 */
using Mimerex.Global.Performance.Models;
using System.Diagnostics;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IPerformanceService
{
    bool ShouldWriteRecord(string operationName);
    bool ShouldWriteRecord(AppOperation.OperationType operationType);
    void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, DateTime operationStart, Stopwatch serverDuration = null, Stopwatch clientDuration = null, int? personId = null);
    void CreateAndAddPerfRecord(AppOperation.OperationType operationType, AppOperationData[] appOperationData, DateTime operationStart, float serverDuration = 0.0F, float clientDuration = 0.0F, int? personId = null);
}
