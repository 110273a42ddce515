/*
 * Checks that locale and user node ids are positive, throwing ArgumentOutOfRangeException
 * otherwise. It then passes them to the my-documents repository to get a localized heading or a
 * user's protocol count.
 */
using System;
using Mimerex.API.Utils;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class MyDocumentsService : IMyDocumentsService
    {
        public IMyDocumentsRepository myDocumentsRepository = new MyDocumentsRepository();

        public string GetLocalizedHeading(int localeId)
        {
            if (localeId <= 0)
                throw new ArgumentOutOfRangeException("Parameter localeId must be greater than 0");

            return myDocumentsRepository.GetLocalizedHeading(localeId);
        }

        public int GetUserProtocolsCount(int userNodeId)
        {
            if (userNodeId <= 0)
                throw new ArgumentOutOfRangeException("Parameter userNodeId must be greater than 0");

            return myDocumentsRepository.GetUserProtocolsCount(userNodeId);
        }
    }
}
