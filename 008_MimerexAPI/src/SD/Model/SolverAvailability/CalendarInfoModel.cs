/*
 * Calendar data collected for people: out-of-office and auto-reply state, shifts and calendar
 * events, plus an optional ticket due date. Each entry carries its own PersonId, so one
 * CalendarInfoModel can hold entries for several people.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model.SolverAvailability
{
    public class CalendarInfoModel
    {
        /// <summary>
        /// The three collections have no initializer, so they stay null until assigned.
        /// </summary>
        public IEnumerable<OutOfOfficeInfoModel> OutOfOffice { get; set; }
        public IEnumerable<ShiftInfoModel> Shifts { get; set; }
        public IEnumerable<EventInfoModel> Events { get; set; }
        public DateTime? TicketDueDate { get; set; }
    }

    public class OutOfOfficeInfoModel
    {
        public int PersonId { get; set; }
        /// <summary>
        /// OutOfOffice and AutoReplies are separate flags, each with its own optional start and
        /// end.
        /// </summary>
        public bool OutOfOffice { get; set; }
        public DateTime? OutOfOfficeStart { get; set; }
        public DateTime? OutOfOfficeEnd { get; set; }
        public bool AutoReplies { get; set; }
        public AutomaticRepliesStatus.Status Status { get; set; }
        public DateTime? AutoRepliesStart { get; set; }
        public DateTime? AutoRepliesEnd { get; set; }
        public string? AutoRepliesMessage { get; set; }
        public bool SyncAvailability { get; set; }
    }

    public class EventInfoModel
    {
        public int PersonId { get; set; }
        public CalendarEvent.ShowAs ShowAs { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public bool IsAllDay { get; set; }
    }
}
