using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDict")]
    public partial class tblDict
    {
    }
}
