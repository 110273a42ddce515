/*
 * Asynchronous retention cleanup for tenant diagnostics, security change and sign-in logs, each
 * keyed by days, plus diagnostics size info and a count-based diagnostics variant.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Service.Models.Common.DatabaseLogRetention;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface IDatabaseLogRetentionRepository
  {
    Task TenantDiagnosticsLogRetentionByDaysAsync(int retentionDays, CancellationToken cancellationToken);
    Task TenantSecurityChangeLogRetentionAsync(int retentionDays, CancellationToken cancellationToken);

    Task TenantSigninLogRetentionAsync(int retentionDays, CancellationToken cancellationToken);

    Task<TableSizeInfoModel> GetTenantDiagnosticsLogSizeAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Takes a row count rather than days, unlike the other diagnostics retention method.
    /// </summary>
    Task TenantDiagnosticsLogRetentionByCountAsync(int rowCount, CancellationToken cancellationToken);
  }
}
