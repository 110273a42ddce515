using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblRegValue")]
    public partial class tblRegValue
    {
    }
}
