using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DetectProfile")]
    public partial class DetectProfile
    {
        public virtual int DetectPeriod { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string ProfileName { get; set; }
    }
}
