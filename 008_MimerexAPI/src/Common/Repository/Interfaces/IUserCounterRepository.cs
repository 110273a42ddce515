/*
 * Provides asynchronous user counts: by role kind (solvers, managers, requesters, reporters), by
 * notification channel, and by grid display and mention use. It also returns structured results
 * for locales and system-role membership. Each call takes its own cancellation token, and none
 * depends on another, so they can run in any order.
 */
using Mimerex.API.Common.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IUserCounterRepository
    {
        Task<LocalesCount> GetActiveUserLocalesCountAsync(CancellationToken cancellationToken);

        Task<int> GetCountWithEmailNotificationsAsync(CancellationToken cancellationToken);

        Task<int> GetCountWithTeamsNotificationsAsync(CancellationToken cancellationToken);

        Task<int> GetExceptionalSolversCountAsync(CancellationToken cancellationToken);

        Task<int> GetMainSolversCountAsync(CancellationToken cancellationToken);

        Task<int> GetManagersCountAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns a SystemRolesMemberCount object rather than an int, unlike most members here.
        /// </summary>
        Task<SystemRolesMemberCount> GetMembersInSystemRolesAsync(CancellationToken cancellationToken);

        Task<int> GetRequestersCountAsync(CancellationToken cancellationToken);

        Task<int> GetRequestReportersCountAsync(CancellationToken cancellationToken);

        Task<int> GetSolversCountAsync(CancellationToken cancellationToken);

        Task<int> GetUserCountWithRequestsDisplayedInTableAsync(CancellationToken cancellationToken);
        Task<int> GetMentionsUsedCountAsync(CancellationToken cancellationToken);
    }
}
