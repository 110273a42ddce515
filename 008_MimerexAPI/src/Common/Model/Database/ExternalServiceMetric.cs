using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.ExternalServiceMetric")]
    public partial class ExternalServiceMetric
    {
    }
}
