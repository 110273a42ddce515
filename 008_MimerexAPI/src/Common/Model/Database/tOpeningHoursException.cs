/*
 * Maps dbo.tOpeningHoursException: an interval from dFrom to dTo, marked open or closed by bOpen
 * and tied to opening hours by liOpeningHoursId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tOpeningHoursException")]
    public partial class tOpeningHoursException
    {
        [Key]
        public virtual int iOpeningHoursExceptionId { get; set; }

        public virtual DateTime dFrom { get; set; }

        public virtual DateTime dTo { get; set; }

        public virtual bool bOpen { get; set; }

        public virtual string mNotes { get; set; }

        public virtual int liOpeningHoursId { get; set; }
    }
}
