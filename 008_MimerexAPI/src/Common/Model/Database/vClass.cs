/*
 * Maps a dbo.vClass row for Dapper.Contrib: an intClassId with its txtClass text.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vClass")]
    public partial class vClass
    {
        public virtual int intClassId { get; set; }

        public virtual string txtClass { get; set; }
    }
}
