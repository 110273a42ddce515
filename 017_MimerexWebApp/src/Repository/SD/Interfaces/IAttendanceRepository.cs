/*
 * Declares synchronous per-person break and attendance checks, a list of break reasons, and
 * closing the current interval with a note.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IAttendanceRepository
{
	bool IsBreakOn(int personId);
	IEnumerable<string> GetBreakReasons();
	bool IsAttendanceOn(int personId);
	void FinishCurrentIntervalAndStartNew(int personId, string note);
}
