/*
 * Holds a dbo.tblNotice row for Dapper.Contrib, keyed by the generated intNoticeId. lintNodeId
 * can't hold NULL, while liPersonId and dteDateTime may.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblNotice")]
    public partial class tblNotice
    {
        public virtual DateTime? dteDateTime { get; set; }

        [Key]
        public virtual int intNoticeId { get; set; }

        public virtual int lintNodeId { get; set; }

        public virtual int? liPersonId { get; set; }

        public virtual string txtDesc { get; set; }

        public virtual string txtSubject { get; set; }
    }
}
