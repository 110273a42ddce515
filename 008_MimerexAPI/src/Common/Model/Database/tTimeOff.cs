/*
 * Maps dbo.tTimeOff: a dated entry with a half flag, notes and a kind id; it has no key property.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tTimeOff")]
    public partial class tTimeOff
    {
        public virtual bool bHalf { get; set; }

        public virtual DateTime dTimeOff { get; set; }

        public virtual int liTimeOffKindId { get; set; }

        public virtual string mNotes { get; set; }
    }
}
