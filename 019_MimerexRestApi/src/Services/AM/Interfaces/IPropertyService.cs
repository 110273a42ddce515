/*
 * Declares property reads for several objects, all property kinds, and an update of one object's
 * properties, without the repository's canReadAll flag.
 */
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IPropertyService
{
    Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds);
    IEnumerable<PropertyKind> GetAll();
    Task Update(int objectId, UpdateProperties propertiesToUpdate);
}
