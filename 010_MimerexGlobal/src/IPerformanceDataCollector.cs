/*
 * Lets callers queue operation timing records and ask whether measurement is on.
 */
using Mimerex.Global.Performance.Models;

namespace Mimerex.Global
{
	public interface IPerformanceDataCollector
	{
		void Add(AppOperationRecord record);
		bool IsMeasurementEnabled();
	}
}
