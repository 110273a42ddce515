using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketTemplate")]
    public partial class TicketTemplate
    {
        public virtual string Daily { get; set; }

        public virtual string DailyAfterClosing { get; set; }

        public virtual string DailyEveryWeekday { get; set; }

        public virtual string DailyEveryXDays { get; set; }

        public virtual string Description { get; set; }

        public virtual string EndAfter { get; set; }

        public virtual DateTime? EndDate { get; set; }

        public virtual int HdSectionId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string Monthly { get; set; }

        public virtual string MonthlyAfterClosing { get; set; }

        public virtual string MonthlyDayInMonth { get; set; }

        public virtual string MonthlyDayInMonthEveryXMonths { get; set; }

        public virtual string MonthlyDayInWeek { get; set; }

        public virtual string MonthlyDayInWeekEveryXMonths { get; set; }

        public virtual string MonthlyEveryXDayInWeek { get; set; }

        public virtual string Name { get; set; }

        public virtual bool Planning { get; set; }

        public virtual int? SolverGroupId { get; set; }

        public virtual int? SolverId { get; set; }

        public virtual DateTime? StartDate { get; set; }

        public virtual string Weekly { get; set; }

        public virtual string WeeklyAfterClosing { get; set; }

        public virtual string WeeklyEveryXDays { get; set; }

        public virtual string WeeklyFriday { get; set; }

        public virtual string WeeklyMonday { get; set; }

        public virtual string WeeklySaturday { get; set; }

        public virtual string WeeklySunday { get; set; }

        public virtual string WeeklyThursday { get; set; }

        public virtual string WeeklyTuesday { get; set; }

        public virtual string WeeklyWednesday { get; set; }

        public virtual string Yearly { get; set; }

        public virtual string YearlyAfterClosing { get; set; }

        public virtual string YearlyDayInMonth { get; set; }

        public virtual string YearlyDayInMonthOnMonth { get; set; }

        public virtual string YearlyDayInWeek { get; set; }

        public virtual string YearlyDayInWeekOnMonth { get; set; }

        public virtual string YearlyEveryXDayInWeek { get; set; }
    }
}
