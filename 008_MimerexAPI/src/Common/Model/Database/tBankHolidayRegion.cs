using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tBankHolidayRegion")]
    public partial class tBankHolidayRegion
    {
    }
}
