using System;
using System.Diagnostics;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal
{
	public static class Performance
	{
		/// <summary>
		/// Ask for possibility of write perfomance record according to provided operationName
		/// </summary>
		/// <param name="operationName"></param>
		/// <returns>True - perfomance record should be set</returns>
		public static bool ShouldWriteRecord(string operationName)
		{
			// Every member here delegates to IPerformanceService through ActionInvoker, so the
			// service decides the rules.
			return ActionInvoker<Common.Service.Interfaces.IPerformanceService>.InvokeAction(Service => Service.ShouldWriteRecord(operationName));
		}

		/// <summary>
		/// Ask for possibility of write perfomance record according to provided operationType
		/// </summary>
		/// <param name="operationType"></param>
		/// <returns>True - perfomance record should be set</returns>
		public static bool ShouldWriteRecord(Global.Performance.Models.AppOperation.OperationType operationType)
		{
			// Same check as above, keyed by operation type instead of name.
			return ActionInvoker<Common.Service.Interfaces.IPerformanceService>.InvokeAction(Service => Service.ShouldWriteRecord(operationType));
		}

		/// <summary>
		/// Measure Performance without measuring response duration
		/// </summary>
		/// <param name="operationType"></param>
		/// <param name="appOperationData"></param>
		/// <param name="personId"></param>
		public static void CreateAndAddPerfRecord(Global.Performance.Models.AppOperation.OperationType operationType, 
			Global.Performance.Models.AppOperationData[] appOperationData,
			DateTime operationStart, 
			Stopwatch serverDuration = null, 
			Stopwatch clientDuration = null, 
			int? personId = null)
		{
			// Stopwatch overload; either duration may be null when it was not measured.
			ActionInvoker<Common.Service.Interfaces.IPerformanceService>.InvokeAction(Service => Service.CreateAndAddPerfRecord(operationType, appOperationData, operationStart, serverDuration, clientDuration, personId));
		}
		/// <summary>
		/// Float overload for durations already measured; 0 is the default when a duration is
		/// missing.
		/// </summary>
		public static void CreateAndAddPerfRecord(Global.Performance.Models.AppOperation.OperationType operationType,
			Global.Performance.Models.AppOperationData[] appOperationData,
			DateTime operationStart,
			float serverDuration = 0,
			float clientDuration = 0,
			int? personId = null)
		{
			ActionInvoker<Common.Service.Interfaces.IPerformanceService>.InvokeAction(Service => Service.CreateAndAddPerfRecord(operationType, appOperationData, operationStart, serverDuration, clientDuration, personId));
		}
	}
}
