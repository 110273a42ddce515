/*
 * Suggests companies from a sample string and maps a uid to a nullable company id.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces
{
    public interface ICompanyRepository
    {
        IEnumerable<tblCompany> SuggestCompany(string sample);
        Task<int?> GetIdByUidAsync(int uid, CancellationToken cancellationToken);
    }
}
