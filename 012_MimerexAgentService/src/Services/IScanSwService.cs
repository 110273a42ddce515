/*
 * Runs a software scan by its settings, returning named results asynchronously.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.AgentService.Models.RestApiModels;

namespace Mimerex.AgentService.Services;

public interface IScanSwService
{
    Task<Dictionary<string, object>> ScanAsync(ScanSettings scanSettings, CancellationToken cancellationToken);
}
