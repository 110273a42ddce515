/*
 * Maps a dbo.vColumnLoc row: a column id, its sTable and sColumn names, a Type text and
 * LocalizedTitle, together with Removed in the same partial class.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vColumnLoc")]
    public partial class vColumnLoc
    {
        public virtual int iColumnId { get; set; }

        public virtual string LocalizedTitle { get; set; }

        public virtual string sColumn { get; set; }

        public virtual string sTable { get; set; }

        public virtual string Type { get; set; }
    }
}
