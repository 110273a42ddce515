/*
 * Declares property definition queries, a single definition read driven by query parameters, and
 * value suggestions for a property kind.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IObjectPropertyDefinitionService
{
    Task<IEnumerable<QueryResult<ObjectPropertyDefinition>>> GetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken);
    Task<ObjectPropertyDefinition?> GetByIdAsync(IQueryParams prms, CancellationToken cancellationToken);
    /// <summary>
    /// Takes a kind id, whereas the repository method takes the kind row; personId defaults to
    /// null.
    /// </summary>
    Task<IEnumerable<ObjectPropertySuggestion>> SuggestValues(int kindId, string query, int? classId, CancellationToken cancellation, int? personId = null);
}
