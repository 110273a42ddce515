/*
 * Holds a dbo.tblLicHistItem row, keyed by the generated intLicHistItemId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblLicHistItem")]
    public partial class tblLicHistItem
    {
        public virtual string ActivationKey { get; set; }

        public virtual bool AutoAssigned { get; set; }

        public virtual int? ExternalObjectId { get; set; }

        [Key]
        public virtual int intLicHistItemId { get; set; }

        public virtual int? LicensesCount { get; set; }

        /// <summary>
        /// lintLicHistId is an int that can't be NULL, unlike NodeId and ExternalObjectId, and it
        /// has the same type as tblLicHist's key intLicHistId.
        /// </summary>
        public virtual int lintLicHistId { get; set; }

        public virtual int? NodeId { get; set; }

        public virtual string txtDepartment { get; set; }

        public virtual string txtInventoryNum { get; set; }

        public virtual string txtMemo { get; set; }
    }
}
