/*
 * Serves company lookups, suggestions, name and usage checks, and new UIDs straight from a
 * CompanyRepository it creates itself. The three operations that change data are guarded by a
 * permission check. CreateOrUpdate, Replace and Delete throw a Forbidden CustomHttpException
 * unless the current person holds the global EditCompaniesAndLocations behavior or can modify any
 * licenses. The read operations have no such check.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Net;

namespace Mimerex.WebApp.Service.AM
{
    public class CompanyService : ICompanyService
    {
        /// <summary>
        /// A public field initialized in place rather than injected.
        /// </summary>
        public ICompanyRepository companyRepository = new CompanyRepository();

        /// <summary>
        /// Evaluated anew on each access, so the check reflects the current principal at the time
        /// of the call.
        /// </summary>
        private bool CanCurrentPersonModify => PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.EditCompaniesAndLocations) || PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses();

        public tblCompany GetById(int companyId)
        {
            return this.companyRepository.GetById(companyId);
        }

        public IEnumerable<object> SuggestCompany(string sample)
        {
            return this.companyRepository.SuggestCompany(sample);
        }

        public int CreateOrUpdate(tblCompany entity)
        {
            if (!CanCurrentPersonModify)
                throw new CustomHttpException(HttpStatusCode.Forbidden);

            return this.companyRepository.CreateOrUpdate(entity);
        }

        public void Replace(int companyId, int replaceWithId)
        {
            if (!CanCurrentPersonModify)
                throw new CustomHttpException(HttpStatusCode.Forbidden);

            // Replace is called before Delete, so the repository's replacement work for companyId
            // runs while that company still exists.
            this.companyRepository.Replace(companyId, replaceWithId);
            this.companyRepository.Delete(companyId);
        }

        public bool IsUsed(int companyId)
        {
            return this.companyRepository.IsUsed(companyId);
        }

        public void Delete(int companyId)
        {
            if (!CanCurrentPersonModify)
                throw new CustomHttpException(HttpStatusCode.Forbidden);

            this.companyRepository.Delete(companyId);
        }

        public bool IsNameUsed(string companyName, int companyId)
        {
            return this.companyRepository.IsNameUsed(companyName, companyId);
        }

        public int GetNewUID()
        {
            return this.companyRepository.GetNewUID();
        }
    }
}
