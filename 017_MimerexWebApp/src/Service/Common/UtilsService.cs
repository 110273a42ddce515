/*
 * Passes the given person id to the repository's context info, or the current principal's id when
 * none is given.
 */
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Service.Common
{
    public class UtilsService : IUtilsService
    {
        public UtilsRepository utilsRepository = new();

        public void SetContextInfo(int? personId = null) => utilsRepository.SetContextInfo(personId ?? Infrastructure.PersonPrincipal.CurrentPersonId);
    }
}
