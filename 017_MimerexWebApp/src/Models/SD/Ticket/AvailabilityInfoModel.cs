/*
 * Groups everything shown about a person's availability next to a ticket: out-of-office and
 * automatic-reply details, the current shift, the current calendar event, a list of calendar
 * periods, ticket counts and the ticket due date. The nested classes are plain property bags.
 * CalendarInfoModel bundles shifts, events and an out-of-office record for one period, so a period
 * can be shown from that one object. No member computes anything; callers fill every value.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.SD.Ticket;
public class AvailabilityInfoModel
{
    /// <summary>
    /// Default is the first member, so a new model whose PresenceValue was never set reads Default.
    /// </summary>
    public enum PresenceStatus
    {
        Default,
        AutoReplies,
        OutOfOffice
    }

    public OutOfOfficeInfoModel? OutOfOfficeInfo { get; set; }

    public ShiftInfoModel? ShiftInfo { get; set; }

    public EventInfoModel? EventInfo { get; set; }

    public List<CalendarInfoModel>? CalendarInfo { get; set; }

    /// <summary>
    /// Uses the same type as OutOfOfficeInfo, so it carries the full out-of-office and auto-reply
    /// field set.
    /// </summary>
    public OutOfOfficeInfoModel? MessageInfo { get; set; }

    public string SolverInfo { get; set; }

    public int TicketsTotal { get; set; }

    public int TicketsOverdue { get; set; }

    /// <summary>
    /// Null when there is no due date; the minutes until it are held separately in
    /// TimeToDueDateValue.
    /// </summary>
    public DateTime? TicketDueDate { get; set; }

    /// <summary>
    /// Time to ticket due date in minutes, node cannot serizalize TimeSpan properly
    /// </summary>
    public int TimeToDueDateValue { get; set; }

    public PresenceStatus PresenceValue { get; set; }

    public class OutOfOfficeInfoModel
    {
        public bool OutOfOffice { get; set; }
        public DateTime? OutOfOfficeStart { get; set; }
        public bool OutOfOfficeStartToday { get; set; }
        public DateTime? OutOfOfficeEnd { get; set; }
        public bool OutOfOfficeEndToday { get; set; }
        public bool AutoReplies { get; set; }
        public AutomaticRepliesStatus.Status Status { get; set; }
        public DateTime? AutoRepliesStart { get; set; }
        public bool AutoRepliesStartToday { get; set; }
        public DateTime? AutoRepliesEnd { get; set; }
        public bool AutoRepliesEndToday { get; set; }
        public string AutoRepliesMessage { get; set; }
        public bool SyncAvailability { get; set; }
    }

    public class ShiftInfoModel
    {
        public bool OnShift { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public bool StartToday { get; set; }
        public bool EndToday { get; set; }
        /// <summary>
        /// Nullable, so an unknown day offset stays distinct from zero.
        /// </summary>
        public int? InDays { get; set; }
    }

    public class EventInfoModel
    {
        public CalendarEvent.ShowAs ShowAs { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public bool StartToday { get; set; }
        public bool EndToday { get; set; }
        public bool IsAllDay { get; set; }
    }

    public class CalendarInfoModel
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public bool IsEmpty { get; set; }
        public bool ShiftsEnabled { get; set; }
        /// <summary>
        /// Shifts and Events have no initializer and stay null until assigned.
        /// </summary>
        public IEnumerable<ShiftInfoModel> Shifts { get; set; }
        public IEnumerable<EventInfoModel> Events { get; set; }
        public OutOfOfficeInfoModel OutOfOffice { get; set; }
        public DateTime? TicketDueDate { get; set; }
        public CalendarColor Color { get; set; }
    }
}
