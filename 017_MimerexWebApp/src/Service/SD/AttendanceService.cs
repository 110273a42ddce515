/*
 * Delegates attendance and break queries for a person to a repository, and guards the one write,
 * which closes the current interval and opens a new one, behind checks that break reasons exist
 * and attendance is on.
 */
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;

namespace Mimerex.WebApp.Service.SD
{
	public class AttendanceService : IAttendanceService
	{
		private IAttendanceRepository attendanceRepository = new AttendanceRepository();

		public bool AreBreaksEnabled() => GetBreakReasons().Any();

		public void FinishCurrentIntervalAndStartNew(int personId, string? note)
		{
			// A non-empty note starts a break, so it is ignored while a break is already on;
			// StopBreak passes null, which skips that check.
			if (!AreBreaksEnabled() || !IsAttendanceOn(personId) || (!string.IsNullOrEmpty(note) && IsBreakOn(personId)))
				return;

			attendanceRepository.FinishCurrentIntervalAndStartNew(personId, note);
		}

		public IEnumerable<string> GetBreakReasons() => attendanceRepository.GetBreakReasons();

		public bool IsAttendanceOn(int personId) => attendanceRepository.IsAttendanceOn(personId);

		public bool IsBreakOn(int personId) => attendanceRepository.IsBreakOn(personId);

		public bool ShowStartBreak(int personId) => IsAttendanceOn(personId) && !IsBreakOn(personId);

		public void StopBreak(int personId) => FinishCurrentIntervalAndStartNew(personId, null);
	}
}
