/*
 * Maps class ids to suggestions typed only as object, so callers get no compile-time shape for the
 * results.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object.Interfaces
{
    public interface IObjectTypeService
    {
        Task<IEnumerable<object>> GetSpecificClassSuggestionsAsync(IEnumerable<int> classIds, CancellationToken cancellationToken = default);
    }
}
