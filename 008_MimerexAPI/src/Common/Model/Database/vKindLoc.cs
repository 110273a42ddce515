/*
 * Maps a dbo.vKindLoc row: a kind id intKindId with its LocalizedName and a ColumnName text.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vKindLoc")]
    public partial class vKindLoc
    {
        public virtual string ColumnName { get; set; }

        public virtual int intKindId { get; set; }

        public virtual string LocalizedName { get; set; }
    }
}
