/*
 * Manages email subscriptions: lists stored addresses with their ids, reads subscribers with an
 * optional type filter, and updates one type's subscribers from user ids, role ids and raw email
 * addresses.
 */
using Mimerex.API.Common.Model;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IEmailSubscriptionsService
{
    Task<List<(int Id, string EmailAddress)>> GetEmailsAsync(CancellationToken cancellationToken);
    Task<EmailSubscriptionsModel> GetSubscribersAsync(EmailSubscriptionsType? type = null, CancellationToken cancellationToken = default);
    Task UpdateSubscribersAsync(EmailSubscriptionsType subscriptionsType, List<int> userIds, List<int> roleIds, string[] emails, CancellationToken cancellationToken);
}
