/*
 * Suggests, reads, writes, replaces and deletes companies by integer id, and answers usage and
 * name checks.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface ICompanyService
    {
        IEnumerable<object> SuggestCompany(string sample);
        tblCompany GetById(int companyID);
        int CreateOrUpdate(tblCompany entity);
        /// <summary>
        /// The first id is the company being replaced, and the second is the one that takes its
        /// place.
        /// </summary>
        void Replace(int companyId, int replaceWithId);
        void Delete(int companyId);
        bool IsUsed(int companyId);
        /// <summary>
        /// Takes the company's own id along with the name, so an edited record can be told apart
        /// from another company with that name.
        /// </summary>
        bool IsNameUsed(string companyName, int companyId);
        int GetNewUID();
    }
}
