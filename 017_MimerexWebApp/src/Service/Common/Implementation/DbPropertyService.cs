/*
 * Removes a database property by id, passing the call straight to a repository the service creates
 * itself.
 */
using Mimerex.WebApp.Repository.Common;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class DbPropertyService : IDbPropertyService
    {
        public IDbPropertyRepository dbPropertyRepository = new DbPropertyRepository();
        public void Remove(int id)
        {
            dbPropertyRepository.Remove(id);
        }
    }
}
