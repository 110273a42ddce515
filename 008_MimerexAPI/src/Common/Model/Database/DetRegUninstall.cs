using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DetRegUninstall")]
    public partial class DetRegUninstall
    {
        public virtual int DetectId { get; set; }

        public virtual int RegUninstallId { get; set; }

        public virtual string InstallDate { get; set; }

        public virtual string ProductID { get; set; }

        public virtual string InstallLocation { get; set; }

        public virtual string UninstallString { get; set; }
    }
}
