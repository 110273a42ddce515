/*
 * Returns object health data only when the configuration management and Sd activation flags are
 * both on, and null otherwise. The object and locale ids are checked as positive first, so bad ids
 * throw even when those flags are off. Ticket-type health impacts are passed straight through from
 * the repository.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Health;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class ObjectHealthService : IObjectHealthService
    {
        public IObjectHealthRepository objectHealthRepository = new ObjectHealthRepository();

        public IEnumerable<API.Common.Model.Database.TicketTypeNodeHealthImpact> GetAllTicketTypeNodeHealthImpacts()
        {
            return objectHealthRepository.GetAllTicketTypeNodeHealthImpacts();
        }

        public ObjectHealthModel GetObjectHealth(int objectId, int localeId)
        {
            if (objectId <= 0)
                throw new ArgumentOutOfRangeException("Parameter objectId must be greater than 0");

            if (localeId <= 0)
                throw new ArgumentOutOfRangeException("Parameter localeId must be greater than 0");

            if (ActivationHelper.IsConfigurationManagementActivated && ActivationHelper.IsSdActivated)
            {
                return objectHealthRepository.GetObjectHealth(objectId, localeId);
            }
            return null;
        }
    }
}
