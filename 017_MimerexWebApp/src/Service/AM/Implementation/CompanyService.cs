using System;
using System.Collections.Generic;
using System.Net;
using Mimerex.API.Common.Model.Database;
using RoleBehavior = Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    /// <summary>
    /// Implementation of ICompanyService
    /// </summary>
    public class CompanyService : ICompanyService
    {
        /// <summary>
        /// Repository is created here rather than injected; being public, it can be replaced from
        /// outside.
        /// </summary>
        public ICompanyRepository companyRepository = new CompanyRepository();

        /// <summary>
        /// Get one record
        /// </summary>
        /// <param name="companyId">Id of record</param>
        /// <returns>Entity or throws NullReferenceException</returns>
        public tblCompany GetById(int companyId)
        {
            return companyRepository.GetById(companyId);
        }

        /// <summary>
        /// Get all records, optionaly filtered
        /// </summary>
        /// <param name="sample">Suggester string</param>
        /// <returns>Records</returns>
        public IEnumerable<object> SuggestCompany(string sample)
        {
            return companyRepository.SuggestCompany(sample);
        }

        /// <summary>
        /// Creates or updates one record in dictionary
        /// </summary>
        /// <param name="entity">Entity to create or update</param>
        /// <returns>Id of dictionary</returns>
        public int CreateOrUpdate(tblCompany entity)
        {
            // Only asset administrators or users who can modify any license may create or change
            // companies; others get 403 Forbidden.
            if (!CanCurrentPersonModify)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            return companyRepository.CreateOrUpdate(entity);
        }

        /// <summary>
        /// Replace Company reference in all other tables to new Company.
        /// </summary>
        /// <param name="companyId">Id of Company to be replaced</param>
        /// <param name="replaceWithId">Company that replaces old one</param>
        public void Replace(int companyId, int replaceWithId)
        {
            // Same permission rule as CreateOrUpdate, checked before any reference is moved.
            if (!CanCurrentPersonModify)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            // References must be moved to replaceWithId first, or the delete below would remove a
            // company still in use.
            companyRepository.Replace(companyId, replaceWithId);

            // Companies is not used anywhere -> delete
            companyRepository.Delete(companyId);
        }

        /// <summary>
        /// Determines whether the entity is used in other tables
        /// </summary>
        /// <param name="companyId">Id of entity</param>
        /// <returns>True if entity is used in other tables</returns>
        public bool IsUsed(int companyId)
        {
            return companyRepository.IsUsed(companyId);
        }

        /// <summary>
        /// Delete Company
        /// </summary>
        /// <param name="companyId">Id of Company to be deleted</param>
        public void Delete(int companyId)
        {
            // Deletion needs the same permission as editing.
            if (!CanCurrentPersonModify)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            companyRepository.Delete(companyId);
        }

        /// <summary>
        /// Determines whether a Company name is already used
        /// </summary>
        /// <param name="companyName">Name of Company</param>
        /// <param name="companyId">Same or negative value. In case of checking when updating a company, send the id of which company name is being updated, so it will not check against itself.</param>
        /// <returns>True if a Company name is already used in database</returns>
        public bool IsNameUsed(string companyName, int companyId)
        {
            return companyRepository.IsNameUsed(companyName, companyId);
        }

        /// <summary>
        /// Get a UID for a new Company
        /// </summary>
        /// <returns>A unique UID for a new Company</returns>
        public int GetNewUID()
        {
            return companyRepository.GetNewUID();
        }

        /// <summary>
        /// The false argument is passed straight to HaveGlobalRole; either condition alone grants
        /// modify rights.
        /// </summary>
        private bool CanCurrentPersonModify => PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.AssetsAdministrator, false)
            || PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses();
    }
}
