/*
 * User-count telemetry queries, implemented by UserCounterRepository with one SQL query per
 * method. The role query returns per-role member counts as a single SystemRolesMemberCount. The
 * others return one integer each: requesters, main, regular and exceptional solvers, reporters,
 * managers, users with email or Teams notifications, and users with a given request-list layout
 * value.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Intune;
using Mimerex.Service.Models.Telemetry;

namespace Mimerex.Service.Repository;

public interface IUserCounterRepository
{
  Task<SystemRolesMemberCount> GetMembersInSystemRolesAsync(CancellationToken cancellationToken);
  Task<int> GetRequestersCountAsync(CancellationToken cancellationToken);
  Task<int> GetMainSolversCountAsync(CancellationToken cancellationToken);
  Task<int> GetSolversCountAsync(CancellationToken cancellationToken);
  Task<int> GetCountWithEmailNotificationsAsync(CancellationToken cancellationToken);
  Task<int> GetCountWithTeamsNotificationsAsync(CancellationToken cancellationToken);
  Task<int> GetExceptionalSolversCountAsync(CancellationToken cancellationToken);
  Task<int> GetRequestReportersCountAsync(CancellationToken cancellationToken);
  Task<int> GetManagersCountAsync(CancellationToken cancellationToken);
  Task<int> GetUserCountWithRequestsDisplayedInTableAsync(CancellationToken cancellationToken);
}
