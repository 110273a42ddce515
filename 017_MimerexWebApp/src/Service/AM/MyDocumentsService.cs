/*
 * Passes My Documents queries to its repository, rejecting a zero or negative locale or user node
 * id with ArgumentOutOfRangeException before any lookup.
 */
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using System;

namespace Mimerex.WebApp.Service.AM
{
    public class MyDocumentsService : IMyDocumentsService
    {
        /// <summary>
        /// Public field holding the repository both methods use, read at call time.
        /// </summary>
        public IMyDocumentsRepository myDocumentsRepository = new MyDocumentsRepository();

        public string GetLocalizedHeading(int localeId)
        {
            //Check params
            if (localeId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter localeId must be greater than 0");
            }

            return myDocumentsRepository.GetLocalizedHeading(localeId);
        }

        public int GetUserProtocolsCount(int userNodeId)
        {
            // Check params
            if (userNodeId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter userNodeId must be greater than 0");
            }

            return myDocumentsRepository.GetUserProtocolsCount(userNodeId);
        }
    }
}
