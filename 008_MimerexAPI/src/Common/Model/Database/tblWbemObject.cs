using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblWbemObject")]
    public partial class tblWbemObject
    {
        public virtual string __CLASS { get; set; }

        public virtual bool bolVirtualObject { get; set; }

        public virtual string Caption { get; set; }

        public virtual int lintDetectId { get; set; }

        public virtual string MonitorManufacturer { get; set; }

        public virtual string SerialNumber { get; set; }

        public virtual string UniqueId { get; set; }
    }
}
