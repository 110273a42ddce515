using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DetRegUninstall")]
    public partial class DetRegUninstall
    {
        public virtual int DetectId { get; set; }

        public virtual int RegUninstallId { get; set; }
    }
}
