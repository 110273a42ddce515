using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.SccmConnection")]
    public partial class SccmConnection
    {
        [Key]
        public virtual int id { get; set; }
    }
}
