/*
 * Reads and rewrites e-mail subscription lists, where each subscriber row names a person, a role
 * or a plain address under one subscription type. Reads go straight to the repository or are
 * sorted into the model's two type sections. An update loads the current rows for one type, works
 * out the difference from the requested lists, and applies removals and additions inside one
 * transaction scope.
 */
using System.Threading;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    internal class EmailSubscriptionsService : ServiceBase, IEmailSubscriptionsService
    {
        private readonly IDbContext dbContext;
        private readonly IEmailSubscriptionsRepository emailSubscriptionsRepository;

        public EmailSubscriptionsService(
            IDbContext dbContext,
            IEmailSubscriptionsRepository emailSubscriptionsRepository)
        {
            this.dbContext = dbContext;
            this.emailSubscriptionsRepository = emailSubscriptionsRepository;
        }

        public async Task<List<(int Id, string EmailAddress)>> GetEmailsAsync(CancellationToken cancellationToken)
        {
            Log.Trace(string.Empty);

            return await emailSubscriptionsRepository.GetEmailsAsync(cancellationToken);
        }

        /// <summary>
        /// With type null, both sections are filled from one query. With a type given, only that
        /// section is filled, and the other stays as the model constructor left it.
        /// </summary>
        public async Task<EmailSubscriptionsModel> GetSubscribersAsync(EmailSubscriptionsType? type = null, CancellationToken cancellationToken = default)
        {
            Log.Trace("{Type}", type?.ToString() ?? "All");

            var model = new EmailSubscriptionsModel();
            var subscribers = await emailSubscriptionsRepository.GetSubscribersAsync(type, cancellationToken);
            if (type is null || type == EmailSubscriptionsType.ServiceAndTechnical)
            {
                model.ServiceAndTechnical.Subscribers.AddRange(subscribers.Where(x => x.EmailSubscriptionTypeId == EmailSubscriptionsType.ServiceAndTechnical));
            }
            if (type is null || type == EmailSubscriptionsType.ProductUpdates)
            {
                model.ProductUpdates.Subscribers.AddRange(subscribers.Where(x => x.EmailSubscriptionTypeId == EmailSubscriptionsType.ProductUpdates));
            }

            return model;
        }

        public async Task UpdateSubscribersAsync(EmailSubscriptionsType subscriptionsType, List<int>? userIds, List<int>? roleIds, string[]? emails, CancellationToken cancellationToken)
        {
            Log.Trace("{SubscriptionsType}", subscriptionsType);

            // A null list counts as empty, so passing null for one kind removes every existing
            // subscriber of that kind.
            userIds ??= [];
            roleIds ??= [];
            emails ??= [];

            var existingSubscribers = await emailSubscriptionsRepository.GetSubscribersAsync(subscriptionsType, cancellationToken);

            // A row is removed when the person, role or address it names is missing from the
            // matching requested list. Example: existing person rows 1 and 2 with userIds [2, 3]
            // remove the row for 1, keep 2, and add 3 further down.
            var idsToRemove = existingSubscribers
                .Where(e => (e.PersonId != null && !userIds.Contains(e.PersonId.Value)) ||
                            (e.RoleId != null && !roleIds.Contains(e.RoleId.Value)) ||
                            (e.Email != null && !emails.Contains(e.Email)))
                .Select(e => e.Id)
                .ToList();

            // Sets of the values already stored, so the additions below skip them. E-mail matching
            // uses default string equality, so addresses that differ only in case count as
            // different.
            var existingPersonIds = existingSubscribers
                .Where(e => e.PersonId != null)
                .Select(e => e.PersonId!.Value)
                .ToHashSet();
            var existingRoleIds = existingSubscribers
                .Where(e => e.RoleId != null)
                .Select(e => e.RoleId!.Value)
                .ToHashSet();
            var existingEmails = existingSubscribers
                .Where(e => e.Email != null)
                .Select(e => e.Email!)
                .ToHashSet();

            var toAddPersonIds = userIds.Where(id => !existingPersonIds.Contains(id)).ToList();
            var toAddRoleIds = roleIds.Where(id => !existingRoleIds.Contains(id)).ToList();
            var toAddEmails = emails.Where(e => !existingEmails.Contains(e)).ToArray();

            // Removals and additions share one scope and transaction. Each repository call is
            // skipped when it has nothing to do, but the transaction is still begun and committed.
            using var scope = dbContext.GetScope();
            scope.BeginTransaction();

            if (idsToRemove.Count > 0)
            {
                await emailSubscriptionsRepository.RemoveSubscribersByIdsAsync(idsToRemove, cancellationToken);
            }

            if (toAddPersonIds.Count > 0 || toAddRoleIds.Count > 0 || toAddEmails.Length > 0)
            {
                await emailSubscriptionsRepository.AddSubscribersAsync(subscriptionsType, toAddPersonIds, toAddRoleIds, toAddEmails, cancellationToken);
            }

            // Committed only after both writes succeed; an exception before this line leaves the
            // scope uncommitted when it is disposed.
            scope.CommitTransaction();
        }
    }
}
