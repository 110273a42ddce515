/*
 * Maps dbo.tWorkLoad: a person's hours per day over an optional start and end date, with a
 * generated key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tWorkLoad")]
    public partial class tWorkLoad
    {
        [Key]
        public virtual int iWorkLoadId { get; set; }

        public virtual int liPersonId { get; set; }

        public virtual DateTime? dStart { get; set; }

        public virtual DateTime? dEnd { get; set; }

        public virtual int? iWorkHoursPerDay { get; set; }
    }
}
