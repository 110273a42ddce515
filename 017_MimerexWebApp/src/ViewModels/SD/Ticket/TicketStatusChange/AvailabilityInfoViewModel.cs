/*
 * Describes a person's availability for display: out-of-office and auto-reply periods, the current
 * shift and event, calendar entries for each period, a message block, and counts of total and
 * overdue tickets. The nested classes only hold data. CalendarInfoViewModel reuses the shift,
 * event and out-of-office classes for each period and adds a color and a due date. Most dated
 * items pair their start and end with flags for whether that boundary falls today.
 */
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketStatusChange
{
    public class AvailabilityInfoViewModel
    {
        public OutOfOfficeInfoViewModel? OutOfOfficeInfo { get; set; }
        public ShiftInfoViewModel? ShiftInfo { get; set; }
        public EventInfoViewModel? EventInfo { get; set; }
        public List<CalendarInfoViewModel>? CalendarInfo { get; set; }
        /// <summary>
        /// Reuses the out-of-office type, so it carries the same fields as OutOfOfficeInfo.
        /// </summary>
        public OutOfOfficeInfoViewModel? MessageInfo { get; set; }
        public string SolverInfo { get; set; }
        public int TicketsTotal { get; set; }
        public int TicketsOverdue { get; set; }
        public DateTime? TicketDueDate { get; set; }

        /// <summary>
        /// Keeps the out-of-office period and the auto-reply period as separate date ranges, each
        /// with its own today flags, together with the reply text.
        /// </summary>
        public class OutOfOfficeInfoViewModel
        {
            public bool OutOfOffice { get; set; }
            public DateTime? OutOfOfficeStart { get; set; }
            public bool OutOfOfficeStartToday { get; set; }
            public DateTime? OutOfOfficeEnd { get; set; }
            public bool OutOfOfficeEndToday { get; set; }
            public bool AutoReplies { get; set; }
            public DateTime? AutoRepliesStart { get; set; }
            public bool AutoRepliesStartToday { get; set; }
            public DateTime? AutoRepliesEnd { get; set; }
            public bool AutoRepliesEndToday { get; set; }
            public string AutoRepliesMessage { get; set; }
            public bool SyncAvailability { get; set; }
        }

        public class ShiftInfoViewModel
        {
            public bool OnShift { get; set; }
            public DateTime? Start { get; set; }
            public DateTime? End { get; set; }
            public bool StartToday { get; set; }
            public bool EndToday { get; set; }
            public int? InDays { get; set; }
        }
        public class EventInfoViewModel
        {
            public int ShowAs { get; set; }
            public DateTime? Start { get; set; }
            public DateTime? End { get; set; }
            public bool StartToday { get; set; }
            public bool EndToday { get; set; }
            public bool IsAllDay { get; set; }
        }

        /// <summary>
        /// One entry per calendar period. Shifts and Events can each hold several items, and they
        /// start as null until assigned.
        /// </summary>
        public class CalendarInfoViewModel
        {
            public DateTime? Start { get; set; }
            public DateTime? End { get; set; }
            public bool IsEmpty { get; set; }

            public bool ShiftsEnabled { get; set; }
            public IEnumerable<ShiftInfoViewModel> Shifts { get; set; }
            public IEnumerable<EventInfoViewModel> Events { get; set; }
            public OutOfOfficeInfoViewModel OutOfOffice { get; set; }
            public DateTime? TicketDueDate { get; set; }
            /// <summary>
            /// The color comes from the shared CalendarColor enum.
            /// </summary>
            public CalendarColor Color { get; set; }
        } 
    }
}
