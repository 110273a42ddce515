/*
 * Maps dbo.TicketTemplate for Dapper.Contrib: a ticket template's name, description, section,
 * solver and solver group, with start and end dates, EndAfter, the count and date of tickets
 * already created, NextDate, and scheduling fields grouped under the Daily, Weekly, Monthly and
 * Yearly flags.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTemplate")]
    public partial class TicketTemplate
    {
        /// <summary>
        /// Daily, Weekly, Monthly and Yearly are four separate bool columns; nothing in this class
        /// keeps more than one of them from being true.
        /// </summary>
        public virtual bool Daily { get; set; }

        public virtual int? DailyAfterClosing { get; set; }

        public virtual bool DailyEveryWeekday { get; set; }

        public virtual int? DailyEveryXDays { get; set; }

        public virtual string Description { get; set; }

        public virtual int? EndAfter { get; set; }

        /// <summary>
        /// These nullable columns come back as null when the row holds none, so callers check
        /// HasValue before date arithmetic or before incrementing TicketCreatedCount.
        /// </summary>
        public virtual DateTime? LastTicketCreationDate { get; set; }

        public virtual DateTime? NextDate { get; set; }

        public virtual int? TicketCreatedCount { get; set; }

        public virtual int? UserId { get; set; }

        public virtual DateTime? EndDate { get; set; }

        public virtual int HdSectionId { get; set; }

        /// <summary>
        /// [Key] marks id as database-generated: Dapper.Contrib's Insert omits it and returns the
        /// new identity.
        /// </summary>
        [Key]
        public virtual int id { get; set; }

        public virtual bool Monthly { get; set; }

        public virtual int? MonthlyAfterClosing { get; set; }

        public virtual int? MonthlyDayInMonth { get; set; }

        public virtual int? MonthlyDayInMonthEveryXMonths { get; set; }

        public virtual int? MonthlyDayInWeek { get; set; }

        public virtual int? MonthlyDayInWeekEveryXMonths { get; set; }

        public virtual int? MonthlyEveryXDayInWeek { get; set; }

        public virtual string Name { get; set; }

        public virtual bool Planning { get; set; }

        public virtual int? SolverGroupId { get; set; }

        public virtual int? SolverId { get; set; }

        public virtual DateTime? StartDate { get; set; }

        public virtual bool Weekly { get; set; }

        public virtual int? WeeklyAfterClosing { get; set; }

        public virtual int? WeeklyEveryXDays { get; set; }

        /// <summary>
        /// Each weekday is its own bool column, so a schedule on Monday and Friday sets
        /// WeeklyMonday and WeeklyFriday and leaves the other five false.
        /// </summary>
        public virtual bool WeeklyFriday { get; set; }

        public virtual bool WeeklyMonday { get; set; }

        public virtual bool WeeklySaturday { get; set; }

        public virtual bool WeeklySunday { get; set; }

        public virtual bool WeeklyThursday { get; set; }

        public virtual bool WeeklyTuesday { get; set; }

        public virtual bool WeeklyWednesday { get; set; }

        public virtual bool Yearly { get; set; }

        public virtual int? YearlyAfterClosing { get; set; }

        public virtual int? YearlyDayInMonth { get; set; }

        public virtual int? YearlyDayInMonthOnMonth { get; set; }

        public virtual int? YearlyDayInWeek { get; set; }

        public virtual int? YearlyDayInWeekOnMonth { get; set; }

        public virtual int? YearlyEveryXDayInWeek { get; set; }

        // The removal columns of dbo.TicketTemplate: a removed template keeps its row with the time
        // and the person who removed it.
        public virtual DateTime? RemovedDate { get; set; }

        public virtual int? RemovedByPersonId { get; set; }

    }
}
