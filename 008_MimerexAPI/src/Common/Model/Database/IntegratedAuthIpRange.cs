using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.IntegratedAuthIpRange")]
    public partial class IntegratedAuthIpRange
    {
        [Key]
        public virtual int id { get; set; }

        /// <summary>The first address of the range as a number (a.b.c.d is a*2^24 + b*2^16 + c*2^8 + d).</summary>
        public virtual long? FromIP { get; set; }

        public virtual long? ToIP { get; set; }
    }
}
