using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tOpeningHours")]
    public partial class tOpeningHours
    {
        [Key]
        public virtual int iOpeningHoursId { get; set; }

        public virtual string sOpeningHours { get; set; }
    }
}
