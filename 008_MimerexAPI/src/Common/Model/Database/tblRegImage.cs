/*
 * Holds a dbo.tblRegImage row for Dapper.Contrib, keyed by the generated intRegImageId, while
 * intRegImageUID is an ordinary column that Insert writes. Among the non-string properties only
 * dteTimeStamp and nOccurance can be NULL, and the ints and bools go in as 0 or false when unset.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblRegImage")]
    public partial class tblRegImage
    {
        public virtual bool bolProductKey { get; set; }

        public virtual bool bolValid { get; set; }

        public virtual DateTime? dteTimeStamp { get; set; }

        public virtual int intDays { get; set; }

        public virtual int intOrder { get; set; }

        [Key]
        public virtual int intRegImageId { get; set; }

        public virtual int intRegImageUID { get; set; }

        public virtual int lintProductId { get; set; }

        public virtual int lintRegKeyTypeId { get; set; }

        public virtual int lintUseTypeId { get; set; }

        public virtual string NidParentProduct { get; set; }

        /// <summary>
        /// nOccurance is a nullable double, so unlike the int columns beside it, it can hold
        /// fractions.
        /// </summary>
        public virtual double? nOccurance { get; set; }

        public virtual string txtCertifiedBy { get; set; }

        public virtual string txtComments { get; set; }

        public virtual string txtDeviceName { get; set; }

        public virtual string txtDisplayName { get; set; }

        public virtual string txtDisplayVersion { get; set; }

        public virtual string txtHostName { get; set; }

        public virtual string txtLastUser { get; set; }

        public virtual string txtNodeStatus { get; set; }

        public virtual string txtPath { get; set; }

        public virtual string txtPublisher { get; set; }

        public virtual string txtSource { get; set; }
    }
}
