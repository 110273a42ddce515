using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// One Windows event-log entry a detection found (WMI Win32_NTLogEvent); the key is an
    /// identity column that the insert returns.
    /// </summary>
    [Table("dbo.DetectEventLog")]
    public partial class DetectEventLog
    {
        [Key]
        public virtual long Id { get; set; }

        public virtual int DetectId { get; set; }

        public virtual DateTime? EventDate { get; set; }

        public virtual int EventID { get; set; }

        public virtual string Message { get; set; }
    }
}
