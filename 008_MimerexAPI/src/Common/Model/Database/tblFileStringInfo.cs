/*
 * Holds a dbo.tblFileStringInfo row: a set of text fields, plus intCodePage and intLanguage as
 * ints. No property is a [Key], so Dapper.Contrib's Insert writes lintFileId and every other
 * property as plain columns, and unset strings go in as NULL.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblFileStringInfo")]
    public partial class tblFileStringInfo
    {
        /// <summary>
        /// If left unset, intCodePage and intLanguage are written as 0.
        /// </summary>
        public virtual int intCodePage { get; set; }

        public virtual int intLanguage { get; set; }

        public virtual int lintFileId { get; set; }

        public virtual string txtComments { get; set; }

        public virtual string txtCompanyName { get; set; }

        public virtual string txtFileDescription { get; set; }

        public virtual string txtFileVersion { get; set; }

        public virtual string txtInternalName { get; set; }

        public virtual string txtLegalCopyright { get; set; }

        public virtual string txtLegalTrademarks { get; set; }

        public virtual string txtOriginalFilename { get; set; }

        public virtual string txtPrivateBuild { get; set; }

        public virtual string txtProductName { get; set; }

        public virtual string txtProductVersion { get; set; }

        public virtual string txtSpecialBuild { get; set; }
    }
}
