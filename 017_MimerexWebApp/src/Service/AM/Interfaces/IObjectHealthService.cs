/*
 * Lists every ticket type health impact and computes an object's health for a locale
 * asynchronously.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Health;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IObjectHealthService
    {
        IEnumerable<TicketTypeNodeHealthImpact> GetAllTicketTypeNodeHealthImpacts();
        /// <summary>
        /// The cancellation token has no default and must be passed.
        /// </summary>
        Task<ObjectHealthModel> GetObjectHealthAsync(int objectId, int localeId, CancellationToken cancellationToken);
    }
}
