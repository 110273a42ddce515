using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// Overtime hours a person has taken off (the attendance page's overtime disposals). Removal
    /// records who and when; a removed row stays in the table.
    /// </summary>
    [Table("dbo.WorkOvertimeDisposal")]
    public class WorkOvertimeDisposal
    {
        [Key]
        public virtual int id { get; set; }

        public virtual int PersonId { get; set; }

        public virtual double Hours { get; set; }

        public virtual DateTime Date { get; set; }

        public virtual string Notes { get; set; }

        public virtual int CreatedByPersonId { get; set; }

        public virtual DateTime? RemovedDate { get; set; }

        public virtual int? RemovedByPersonId { get; set; }
    }
}
