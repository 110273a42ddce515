using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tWeekOpeningHours")]
    public partial class tWeekOpeningHours
    {
    }
}
