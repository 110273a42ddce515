using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.IntegratedAuthIpRange")]
    public partial class IntegratedAuthIpRange
    {
    }
}
