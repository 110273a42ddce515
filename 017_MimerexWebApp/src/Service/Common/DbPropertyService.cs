/*
 * Removes a database property by id through a repository that the class creates for itself.
 */
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Service.Common
{
    public class DbPropertyService : IDbPropertyService
    {
        public void Remove(int id)
        {
            dbPropertyRepository.Remove(id);
        }

        /// <summary>
        /// A public field set inline, so callers can replace the repository.
        /// </summary>
        public IDbPropertyRepository dbPropertyRepository = new DbPropertyRepository();
    }
}
