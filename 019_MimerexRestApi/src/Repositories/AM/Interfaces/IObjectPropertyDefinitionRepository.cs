/*
 * Declares cancellable reads of object property definitions and value suggestions for a single
 * property definition.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IObjectPropertyDefinitionRepository
{
    Task<IEnumerable<QueryResult<ObjectPropertyDefinition>>> GetByParamsAsync(IQueryParams prms, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the database kind row itself rather than its id, and classId may be null.
    /// </summary>
    Task<IEnumerable<ObjectPropertySuggestion>> SuggestValues(tblKind propertyDefinition, string query, int? classId, CancellationToken cancellationToken);
}
