/*
 * Maps dbo.AzureAdTenant through Dapper.Contrib: one row per tenant with its name, its tenant id
 * and an on/off flag for each feature that can run against it.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.AzureAdTenant")]
    public partial class AzureAdTenant
    {
        public virtual bool AutomaticReplies { get; set; }

        public virtual string AzureTenantId { get; set; }

        public virtual bool Calendar { get; set; }

        /// <summary>
        /// Identity key: Dapper.Contrib's Insert leaves it out of the insert and sets it from the
        /// generated value.
        /// </summary>
        [Key]
        public virtual int id { get; set; }

        public virtual bool ImportUserObjects { get; set; }

        public virtual bool Intune { get; set; }

        public virtual bool KnowledgeBaseSharepointIndex { get; set; }

        public virtual bool M365Licenses { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Null when no SCIM secret token hash has been generated; it holds only the time of
        /// generation.
        /// </summary>
        public virtual DateTime? ScimSecretTokenHashLastGenerated { get; set; }

        public virtual bool Shifts { get; set; }

        public virtual bool UseOrganizationStructure { get; set; }

        public virtual bool UserPortraits { get; set; }

        public virtual bool UserPresence { get; set; }
    }
}
