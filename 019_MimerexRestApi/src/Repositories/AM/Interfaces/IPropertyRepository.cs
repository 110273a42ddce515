/*
 * Declares reads of object properties and property kinds, a lookup of a non-localized name,
 * template property kinds, a user object id lookup and a required-property alert recalculation.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IPropertyRepository
{
    Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds, bool canReadAll);
    IEnumerable<PropertyKind> GetAll(bool canReadAll);
    Task<string?> GetNonLocalizedName(string localizedName, int localeId);        
    /// <summary>
    /// nodeIds is a single string, not a list, and recalculateAll defaults to false.
    /// </summary>
    Task CalculateRequiredPropertyAlertAsync(string nodeIds, CancellationToken cancellationToken, bool recalculateAll = false);
    Task<IEnumerable<tblKind>> GetTemplatePropertiesKindsFromObject(int objectId, CancellationToken cancellationToken);
    /// <summary>
    /// Synchronous, and the nullable result means a name can yield no id.
    /// </summary>
    int? GetUserObjectIdByName(string name);
}
