/*
 * Property reads for many objects without the repository's canReadAll flag, and an update from an
 * UpdateProperties model for one object.
 */
using Mimerex.Rest.Api.Models.AM;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Services.AM
{
    public interface IPropertyService
    {
        Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds);
        Task Update(int objectId, UpdateProperties propertiesToUpdate);
    }
}
