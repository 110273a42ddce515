using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces;

/// <summary>
/// Loads the computers' scans from SCCM (Configuration Manager) with the service's settings.
/// </summary>
public interface ISccmService
{
    Task LoadAsync(MimerexServiceSettings settings, CancellationToken cancellationToken);
}
