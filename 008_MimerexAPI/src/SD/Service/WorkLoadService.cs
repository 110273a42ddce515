/*
 * Adds, updates and deletes tWorkLoad records by handing them straight to the user workload
 * repository. A null model is rejected with ArgumentNullException before the repository is called,
 * and no transaction scope is opened here.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    internal class WorkLoadService(IDbContext dbContext, IUserWorkLoadRepository userWorkLoadRepository) : ServiceBase, IWorkLoadService
    {
        private readonly IDbContext dbContext = dbContext;
        private readonly IUserWorkLoadRepository userWorkLoadRepository = userWorkLoadRepository;

        public void Add(tWorkLoad model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            userWorkLoadRepository.Add(model);
        }

        public void Update(tWorkLoad model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            userWorkLoadRepository.Update(model);
        }

        /// <summary>
        /// The id reaches the repository unchecked; an unknown id is left to the repository's
        /// Delete.
        /// </summary>
        public void Delete(int id)
        {
            userWorkLoadRepository.Delete(id);
        }
    }
}
