/*
 * Maps dbo.tBankHolidayRegion for Dapper.Contrib: a region with a generated key, a name and a
 * country code.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tBankHolidayRegion")]
    public partial class tBankHolidayRegion
    {
        [Key]
        public virtual int iBankHolidayRegionId { get; set; }
        public virtual string? CountryCode { get; set; }
        public virtual string? sBankHolidayRegion { get; set; }
    }
}
