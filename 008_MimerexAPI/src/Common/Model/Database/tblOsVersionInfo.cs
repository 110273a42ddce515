using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblOsVersionInfo")]
    public partial class tblOsVersionInfo
    {
    }
}
