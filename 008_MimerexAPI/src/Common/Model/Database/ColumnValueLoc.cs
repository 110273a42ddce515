using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ColumnValueLoc")]
    public partial class ColumnValueLoc
    {

    }
}
