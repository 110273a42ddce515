/*
 * Maps dbo.GraphMailInfo, one mail message reported through a Microsoft Graph subscription: its
 * tenant, resource and message id, when it was created and processed, and its error count with the
 * last error. It has no key property.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.GraphMailInfo")]
    public partial class GraphMailInfo
    {
        public virtual DateTime DateCreated { get; set; }

        public virtual DateTime DateProcessed { get; set; }

        public virtual int ErrorCount { get; set; }

        public virtual int GraphSubscriptionId { get; set; }

        public virtual string LastErrorMessage { get; set; }

        public virtual string MessageId { get; set; }

        public virtual string Resource { get; set; }

        public virtual string TenantId { get; set; }
    }
}
