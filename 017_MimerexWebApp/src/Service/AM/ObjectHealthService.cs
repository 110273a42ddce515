/*
 * Returns ticket-type health impacts and an object's health through a health repository held in a
 * public field. GetObjectHealthAsync rejects non-positive ids and queries only when both
 * IsConfigurationManagementActivated and IsSdActivated are set; otherwise it returns null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Health;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Service.AM
{
    public class ObjectHealthService : IObjectHealthService
    {
        public IObjectHealthRepository objectHealthRepository = new ObjectHealthRepository();

        public IEnumerable<TicketTypeNodeHealthImpact> GetAllTicketTypeNodeHealthImpacts()
        {
            return this.objectHealthRepository.GetAllTicketTypeNodeHealthImpacts();
        }

        public async Task<ObjectHealthModel> GetObjectHealthAsync(int objectId, int localeId, CancellationToken cancellationToken)
        {
            // A value of 0 or below for either id throws before the activation flags are read.
            if (objectId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");
            }

            if (localeId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter localeId must be greater than 0");
            }

            // When either flag is off, the result is null rather than an exception, so callers
            // must handle null.
            if (ActivationHelper.IsConfigurationManagementActivated && ActivationHelper.IsSdActivated)
            {
                return await this.objectHealthRepository.GetObjectHealthAsync(objectId, localeId, cancellationToken);
            }
            return null;
        }
    }
}
