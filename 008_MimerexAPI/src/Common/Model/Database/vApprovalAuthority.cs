using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.vApprovalAuthority")]
    public partial class vApprovalAuthority
    {
    }
}
