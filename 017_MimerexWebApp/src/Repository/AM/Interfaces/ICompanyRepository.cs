using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface ICompanyRepository
{
    /// <summary>
    /// Suggestions are returned untyped, as objects.
    /// </summary>
    IEnumerable<object> SuggestCompany(string sample);
    tblCompany GetById(int companyId);
    
    /// <summary>
    /// Creates a new company if <see cref="tblCompany.OID"/> is <c>0</c>.
    /// Otherwise it updates the existing company.
    /// </summary>
    /// <param name="company"></param>
    /// <returns>Always the <see cref="tblCompany.OID"/> value</returns>
    int CreateOrUpdate(tblCompany company);
    /// <summary>
    /// Moves the uses of companyId over to replaceWithId; call IsUsed before Delete to find out
    /// whether any uses remain.
    /// </summary>
    void Replace(int companyId, int replaceWithId);
    bool IsUsed(int companyId);
    void Delete(int companyId);
    /// <summary>
    /// companyId is passed so the company being edited does not count as a clash with its own name.
    /// </summary>
    bool IsNameUsed(string companyName, int companyId);
    int GetNewUID();
}
