/*
 * Holds a dbo.tblCompany row for Dapper.Contrib. intCompanyId is the generated key that Insert
 * skips and that Update and Delete match on, while intCompanyUID is an ordinary column written
 * like any other.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblCompany")]
    public partial class tblCompany
    {
        public virtual bool bolValid { get; set; }

        /// <summary>
        /// dteTimeStamp is not nullable, so if it is left unset it is written as DateTime.MinValue.
        /// </summary>
        public virtual DateTime dteTimeStamp { get; set; }

        [Key]
        public virtual int intCompanyId { get; set; }

        public virtual int intCompanyUID { get; set; }

        public virtual string txtAddress1 { get; set; }

        public virtual string txtAddress2 { get; set; }

        public virtual string txtCertifiedBy { get; set; }

        public virtual string txtCity { get; set; }

        public virtual string txtDescription { get; set; }

        public virtual string txtName { get; set; }

        public virtual string txtPhone { get; set; }

        public virtual string txtState { get; set; }

        public virtual string txtWeb { get; set; }

        public virtual string txtZIP { get; set; }
    }
}
