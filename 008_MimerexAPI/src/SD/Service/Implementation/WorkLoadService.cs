/*
 * Thin service over the work load repository: Add and Update reject a null model with
 * ArgumentNullException and otherwise pass it on, and Delete forwards the id.
 */
using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service.Implementation
{
	class WorkLoadService : ServiceBase, IWorkLoadService
	{
		private readonly IDbContext dbContext;
		private readonly IUserWorkLoadRepository userWorkLoadRepository;

		public WorkLoadService(IDbContext dbContext, IUserWorkLoadRepository userWorkLoadRepository)
		{
			this.dbContext = dbContext;
			this.userWorkLoadRepository = userWorkLoadRepository;
		}

		public void Add(tWorkLoad model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			this.userWorkLoadRepository.Add(model);
		}

		public void Update(tWorkLoad model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			this.userWorkLoadRepository.Update(model);
		}

		/// <summary>
		/// The id is not checked here; any value, zero or negative included, goes straight to the
		/// repository.
		/// </summary>
		public void Delete(int id)
		{
			this.userWorkLoadRepository.Delete(id);
		}

    }
}
