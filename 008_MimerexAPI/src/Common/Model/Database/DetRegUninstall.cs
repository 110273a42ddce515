/*
 * Maps dbo.DetRegUninstall, the uninstall registry values that one detection read for one program:
 * DetectId and RegUninstallId tie the row to both. With no key property, Dapper.Contrib can insert
 * rows but not Get, Update or Delete them.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.DetRegUninstall")]
    public partial class DetRegUninstall
    {
        public virtual int DetectId { get; set; }

        public virtual int RegUninstallId { get; set; }

        /// <summary>
        /// Kept as the text that was read, not as a date.
        /// </summary>
        public virtual string InstallDate { get; set; }

        public virtual string ProductID { get; set; }

        public virtual string InstallLocation { get; set; }

        public virtual string UninstallString { get; set; }

        public virtual string InstallSource { get; set; }

        public virtual string ModifyPath { get; set; }

        /// <summary>
        /// Null when no size was given.
        /// </summary>
        public virtual int? EstimatedSize { get; set; }

        public virtual bool NoRepair { get; set; }

        public virtual bool NoModify { get; set; }

        public virtual bool NoRemove { get; set; }

        public virtual string Readme { get; set; }

        public virtual string ALC_ProductPath { get; set; }
    }
}
