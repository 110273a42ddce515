/*
 * Maps dbo.tRole for Dapper.Contrib: a role with its name, description and import-related columns,
 * and a generated key that Insert omits.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tRole")]
    public partial class tRole
    {
        public virtual DateTime? AdCreated { get; set; }

        public virtual bool AdDistributionGroup { get; set; }

        public virtual string AdPath { get; set; }

        public virtual string AzureAdObjectId { get; set; }

        /// <summary>
        /// This is nullable, so a role may carry no tenant id, whereas the flags and RoleBehaviorId
        /// are always written.
        /// </summary>
        public virtual int? AzureAdTenantId { get; set; }

        public virtual bool bRoleEveryone { get; set; }

        public virtual string DistributionEmail { get; set; }

        public virtual DateTime? dRoleCreated { get; set; }

        /// <summary>
        /// This is an identity key: Insert leaves iRoleId out and the database assigns it.
        /// </summary>
        [Key]
        public virtual int iRoleId { get; set; }

        public virtual bool IsSample { get; set; }

        public virtual DateTime? LastImport { get; set; }

        public virtual int RoleBehaviorId { get; set; }

        public virtual string sDesc { get; set; }

        public virtual string sRole { get; set; }

        public virtual string sRoleAdGuid { get; set; }
    }
}
