using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblInstHist")]
    public partial class tblInstHist
    {
    }
}
