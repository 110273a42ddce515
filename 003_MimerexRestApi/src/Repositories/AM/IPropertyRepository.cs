/*
 * Batch load of properties for many object ids, gated by canReadAll, and a
 * localized-to-non-localized name lookup per locale.
 */
using Mimerex.Rest.Api.Models.AM;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IPropertyRepository
    {
        Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds, bool canReadAll);
        Task<string> GetNonLocalizedName(string localizedName, int localeId);
    }
}
