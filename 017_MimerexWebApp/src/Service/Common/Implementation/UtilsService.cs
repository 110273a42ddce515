/*
 * Passes the given person id, or the current principal's person id when none is given, to the
 * repository's SetContextInfo.
 */
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class UtilsService : IUtilsService
    {
        public UtilsRepository utilsRepository = new UtilsRepository();

        public void SetContextInfo(int? personId = null)
        {
            utilsRepository.SetContextInfo(personId ?? PersonPrincipal.CurrentPersonId);
        }
    }
}
