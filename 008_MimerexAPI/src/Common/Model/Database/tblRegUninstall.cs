/*
 * Maps one row of dbo.tblRegUninstall for Dapper.Contrib, which takes the table name from the
 * Table attribute and matches columns to properties by name.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblRegUninstall")]
    public partial class tblRegUninstall
    {
        /// <summary>
        /// No property carries [Key] or is named Id, so Dapper.Contrib's key-based Get, Update and
        /// Delete cannot address these rows; queries and Insert still work.
        /// </summary>
        public virtual byte[] Hash { get; set; }

        public virtual int lintRootRegKeyId { get; set; }

        public virtual string txtDisplayName { get; set; }

        public virtual string txtDisplayVersion { get; set; }

        public virtual string txtPath { get; set; }

        public virtual string txtPublisher { get; set; }

        public virtual int? intLanguage { get; set; }

        public virtual int? intVersionMajor { get; set; }

        public virtual int? intVersionMinor { get; set; }

        public virtual string txtComments { get; set; }

        public virtual int? intVersion { get; set; }

        public virtual string txtContact { get; set; }

        public virtual string txtHelpLink { get; set; }

        public virtual string txtHelpTelephone { get; set; }

        /// <summary>
        /// Size is kept as text, unlike the int? version columns, so sorting or summing it needs a
        /// parse first.
        /// </summary>
        public virtual string txtSize { get; set; }

        public virtual string txtURLInfoAbout { get; set; }

        public virtual string txtURLUpdateInfo { get; set; }

        public virtual int? intSystemComponent { get; set; }

        public virtual int? intWindowsInstaller { get; set; }
    }
}
