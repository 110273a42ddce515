/*
 * Declares the data-access contract for email subscriptions, with async reads and writes and one
 * synchronous delete by role id.
 */
using Mimerex.API.Common.Model;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IEmailSubscriptionsRepository
    {
        /// <summary>
        /// Each tuple pairs a subscription type, given as an int rather than the enum, with one
        /// email address.
        /// </summary>
        Task<List<(int subscriptionType, string email)>> GetEmailsAsync(CancellationToken cancellationToken);
        Task<List<EmailSubscriptionModel>> GetSubscribersAsync(EmailSubscriptionsType? type = null, CancellationToken cancellationToken = default);
        Task RemoveSubscribersByIdsAsync(IEnumerable<int> ids, CancellationToken cancellationToken);
        /// <summary>
        /// Subscribers of one type can be added in a single call as person ids, role ids and plain
        /// addresses together.
        /// </summary>
        Task AddSubscribersAsync(EmailSubscriptionsType subscriptionsType, List<int> personIds, List<int> roleIds, string[] emails, CancellationToken cancellationToken);

        void DeleteByRoleId(int id);
    }
}
