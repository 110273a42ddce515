/*
 * Wraps the attendance repository to decide when a person's break may start or stop. Breaks count
 * as enabled only when at least one break reason exists. Both starting and stopping go through
 * FinishCurrentIntervalAndStartNew, which forwards to the repository only when its guards pass.
 */
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Implementation;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.SD.Implementation;

public class AttendanceService : IAttendanceService
{
	private IAttendanceRepository attendanceRepository = new AttendanceRepository();

	public bool AreBreaksEnabled() => GetBreakReasons().Any();

	public void FinishCurrentIntervalAndStartNew(int personId, string note)
	{
		// A non-empty note is dropped while a break is already on, and a null or empty note, as
		// StopBreak sends, needs only attendance to be on.
		if (AreBreaksEnabled() && IsAttendanceOn(personId) && (string.IsNullOrEmpty(note) || !IsBreakOn(personId)))
			attendanceRepository.FinishCurrentIntervalAndStartNew(personId, note);
	}

	public IEnumerable<string> GetBreakReasons() => attendanceRepository.GetBreakReasons();

	public bool IsAttendanceOn(int personId) => attendanceRepository.IsAttendanceOn(personId);

	public bool IsBreakOn(int personId) => attendanceRepository.IsBreakOn(personId);

	public bool ShowStartBreak(int personId) => IsAttendanceOn(personId) && !IsBreakOn(personId);

	public void StopBreak(int personId) => FinishCurrentIntervalAndStartNew(personId, null);
}
