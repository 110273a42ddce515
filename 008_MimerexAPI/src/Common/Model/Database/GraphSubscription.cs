/*
 * Maps dbo.GraphSubscription, a Microsoft Graph change-notification subscription: the resource and
 * change type it watches, its notification and lifecycle URLs, its client state and its expiry,
 * keyed by identity Id.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.GraphSubscription")]
    public partial class GraphSubscription
    {
        public virtual string ChangeType { get; set; }

        public virtual string ClientState { get; set; }

        /// <summary>
        /// Null when no expiry is stored.
        /// </summary>
        public virtual DateTime? ExpirationDateTime { get; set; }

        public virtual int GraphSubscriptionStatusId { get; set; }

        [Key]
        public virtual int Id { get; set; }

        public virtual DateTime LastStatusChangeDate { get; set; }

        public virtual string LastSupportedTlsVersion { get; set; }

        public virtual string LifecycleNotificationUrl { get; set; }

        public virtual string NotificationQueryOptions { get; set; }

        public virtual string NotificationUrl { get; set; }

        public virtual string Resource { get; set; }

        /// <summary>
        /// The subscription's own id as text, separate from the local Id key.
        /// </summary>
        public virtual string SubscriptionId { get; set; }
    }
}
