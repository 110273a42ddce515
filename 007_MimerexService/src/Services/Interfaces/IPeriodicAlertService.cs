/*
 * Service-layer counterpart of IPeriodicAlertRepository, with the identical GetAllToSendAsync
 * signature.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IPeriodicAlertService
    {
        Task<IEnumerable<PeriodicAlert>> GetAllToSendAsync(CancellationToken cancellationToken);
    }
}
