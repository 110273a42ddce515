/*
 * Repository contract that returns periodic alerts to send; IPeriodicAlertService exposes the
 * identical signature.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    public interface IPeriodicAlertRepository
    {
        Task<IEnumerable<PeriodicAlert>> GetAllToSendAsync(CancellationToken cancellationToken);
    }
}
