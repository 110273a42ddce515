/*
 * Holds a dbo.tblFileImage row for Dapper.Contrib. intFileImageId is the generated key that Insert
 * skips and that Update and Delete match on; intFileImageId2 and intFileImageUID are ordinary int
 * columns that Insert writes like the rest. Among the non-string properties only dteTimeStamp can
 * be NULL, and every other one goes in as 0 or false when unset.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblFileImage")]
    public partial class tblFileImage
    {
        public virtual bool bIgnore { get; set; }

        public virtual bool bolProductKey { get; set; }

        public virtual bool bolValid { get; set; }

        public virtual DateTime? dteTimeStamp { get; set; }

        public virtual int FileId { get; set; }

        public virtual int intDays { get; set; }

        [Key]
        public virtual int intFileImageId { get; set; }

        public virtual int intFileImageId2 { get; set; }

        public virtual int intFileImageUID { get; set; }

        public virtual int intFilesCount { get; set; }

        /// <summary>
        /// The file version is held in four separate int columns and the product version in four
        /// more, each read and written on its own. txtFileVersion and txtProductVersion are
        /// separate text columns, and nothing here keeps them in step with the ints.
        /// </summary>
        public virtual int intFileVersionLSHi { get; set; }

        public virtual int intFileVersionLSLo { get; set; }

        public virtual int intFileVersionMSHi { get; set; }

        public virtual int intFileVersionMSLo { get; set; }

        public virtual int intOrder { get; set; }

        public virtual int intProductVersionLSHi { get; set; }

        public virtual int intProductVersionLSLo { get; set; }

        public virtual int intProductVersionMSHi { get; set; }

        public virtual int intProductVersionMSLo { get; set; }

        public virtual int intSize { get; set; }

        public virtual int lintProductId { get; set; }

        public virtual int lintSkippedId { get; set; }

        public virtual int lintUseTypeId { get; set; }

        /// <summary>
        /// MD5 is text, while tblFile.Hash is a byte array, so matching the two needs a conversion.
        /// </summary>
        public virtual string MD5 { get; set; }

        public virtual string NidParentProduct { get; set; }

        public virtual string txtCertifiedBy { get; set; }

        public virtual string txtComments { get; set; }

        public virtual string txtCompanyName { get; set; }

        public virtual string txtDeviceName { get; set; }

        public virtual string txtExt { get; set; }

        public virtual string txtFileDescription { get; set; }

        public virtual string txtFileVersion { get; set; }

        public virtual string txtHostName { get; set; }

        public virtual string txtLastUser { get; set; }

        public virtual string txtName { get; set; }

        public virtual string txtNodeStatus { get; set; }

        public virtual string txtOriginalFilename { get; set; }

        public virtual string txtPath { get; set; }

        public virtual string txtProductName { get; set; }

        public virtual string txtProductVersion { get; set; }

        public virtual string txtSource { get; set; }
    }
}
