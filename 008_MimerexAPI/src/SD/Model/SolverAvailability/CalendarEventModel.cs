/*
 * Calendar event with event and series master ids, optional start and end, a CalendarEvent.ShowAs
 * value and an all-day flag.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class CalendarEventModel
    {
        public string? GraphEventId { get; set; }
        public string? GraphSeriesMasterId { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public CalendarEvent.ShowAs ShowAsId { get; set; }

        public bool IsAllDay { get; set; }
    }
}
