using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tWorkLoad")]
    public partial class tWorkLoad
    {
        [Key]
        public virtual int iWorkLoadId { get; set; }
    }
}
