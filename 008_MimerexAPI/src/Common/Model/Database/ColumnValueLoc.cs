/*
 * Maps dbo.ColumnValueLoc, a short text for one column value in one locale; with no key property,
 * rows can be inserted but not fetched by key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ColumnValueLoc")]
    public partial class ColumnValueLoc
    {
        public virtual int ColumnValueId { get; set; }

        public virtual string ColumnValueShort { get; set; }

        public virtual int LocaleId { get; set; }
    }
}
