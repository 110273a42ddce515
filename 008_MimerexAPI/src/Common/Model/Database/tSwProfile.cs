/*
 * Maps dbo.tSwProfile for Dapper.Contrib: a named profile with description, notes and a membership
 * flag, keyed by a generated id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSwProfile")]
    public partial class tSwProfile
    {
        public virtual bool bMemberSwProfile { get; set; }

        [Key]
        public virtual int iSwProfileId { get; set; }

        public virtual string mDescription { get; set; }

        public virtual string mNotes { get; set; }

        public virtual string sSwProfile { get; set; }
    }
}
