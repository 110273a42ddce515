/*
 * Maps dbo.LicHistRelation, a typed link from one licence history entry (BeginLicHistId) to
 * another (EndLicHistId), with who modified it and when, keyed by identity id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.LicHistRelation")]
    public partial class LicHistRelation
    {
        public virtual int BeginLicHistId { get; set; }

        public virtual int EndLicHistId { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int LicHistRelationTypeId { get; set; }

        public virtual int ModifiedByPersonId { get; set; }

        public virtual DateTime ModifiedDate { get; set; }
    }
}
