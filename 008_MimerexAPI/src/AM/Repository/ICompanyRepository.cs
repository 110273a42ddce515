/*
 * Suggests companies that match a text sample and resolves a company id from a uid, returning a
 * nullable id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository
{
    public interface ICompanyRepository
    {
        IEnumerable<tblCompany> SuggestCompany(string sample);

#nullable enable

        Task<int?> GetIdByUidAsync(int uid, CancellationToken cancellationToken);
    }
}
