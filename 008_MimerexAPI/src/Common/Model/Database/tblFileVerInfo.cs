/*
 * Holds a dbo.tblFileVerInfo row of twelve non-nullable int columns. No property is a [Key], so
 * Insert writes all of them, and any left unset goes in as 0.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblFileVerInfo")]
    public partial class tblFileVerInfo
    {
        public virtual int intFileDateLS { get; set; }

        public virtual int intFileDateMS { get; set; }

        public virtual int intFileFlags { get; set; }

        public virtual int intFileFlagsMask { get; set; }

        public virtual int intFileOS { get; set; }

        public virtual int intFileSubtype { get; set; }

        public virtual int intFileType { get; set; }

        /// <summary>
        /// The version values are stored and read as plain ints, with no splitting into parts here.
        /// </summary>
        public virtual int intFileVersionLS { get; set; }

        public virtual int intFileVersionMS { get; set; }

        public virtual int intProductVersionLS { get; set; }

        public virtual int intProductVersionMS { get; set; }

        public virtual int lintFileId { get; set; }
    }
}
