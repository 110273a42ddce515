/*
 * A periodic alert keyed by the generated id. It holds a SQL query text, a start date, a period id
 * and an enabled flag. LastSent and LastModified are nullable, so they can stay unset.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.PeriodicAlert")]
    public partial class PeriodicAlert
    {
        public virtual bool AttachCSV { get; set; }

        public virtual string Description { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual bool IsEnabled { get; set; }

        public virtual DateTime? LastModified { get; set; }

        public virtual DateTime? LastSent { get; set; }

        public virtual string Name { get; set; }

        public virtual int PeriodicAlertPeriodId { get; set; }

        public virtual bool RunOverAnalyticalDatabase { get; set; }

        /// <summary>
        /// The query is stored as text. RunOverAnalyticalDatabase is a separate flag beside it.
        /// </summary>
        public virtual string SqlQuery { get; set; }

        public virtual DateTime StartDate { get; set; }
    }
}
