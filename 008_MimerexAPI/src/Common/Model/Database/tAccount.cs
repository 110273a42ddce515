/*
 * Maps dbo.tAccount for Dapper.Contrib: an account's name in sAccount, two address ids, contact
 * fields, identification numbers, and who created, last modified and removed it and when.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tAccount")]
    public partial class tAccount
    {
        public virtual int? Address2Id { get; set; }

        public virtual int? AddressId { get; set; }

        /// <summary>
        /// dCreated and dModified are non-nullable, so one left unset is written as
        /// DateTime.MinValue; only the removal pair, dRemoved and liRemovedPersonId, may stay null.
        /// </summary>
        public virtual DateTime dCreated { get; set; }

        public virtual DateTime dModified { get; set; }

        public virtual DateTime? dRemoved { get; set; }

        public virtual string Email { get; set; }

        public virtual string Email2 { get; set; }

        public virtual string Fax { get; set; }

        [Key]
        public virtual int iAccountId { get; set; }

        public virtual string IdentificationNumber { get; set; }

        public virtual int liCreatedPersonId { get; set; }

        public virtual int liModifiedPersonId { get; set; }

        public virtual int? liRemovedPersonId { get; set; }

        public virtual string Phone { get; set; }

        public virtual string Phone2 { get; set; }

        public virtual string sAccount { get; set; }

        public virtual string TaxIdentificationNumber { get; set; }

        public virtual string Web { get; set; }
    }
}
