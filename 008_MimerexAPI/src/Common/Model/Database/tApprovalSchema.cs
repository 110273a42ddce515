/*
 * Maps dbo.tApprovalSchema for Dapper.Contrib: a named schema with its creation time and a
 * generated key.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tApprovalSchema")]
    public partial class tApprovalSchema
    {
        public virtual DateTime dApprovalSchemaCreated { get; set; }

        [Key]
        public virtual int iApprovalSchemaId { get; set; }

        public virtual string sApprovalSchema { get; set; }
    }
}
