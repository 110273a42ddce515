using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tOpeningHoursException")]
    public partial class tOpeningHoursException
    {
    }
}
