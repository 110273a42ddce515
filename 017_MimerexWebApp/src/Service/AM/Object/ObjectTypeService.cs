/*
 * Fetches class suggestions for a set of class ids by handing the ids and the caller's
 * cancellation token to the injected object type repository. The repository's sequence is returned
 * unchanged, with no filtering, caching or validation added here.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Object.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Object
{
    public class ObjectTypeService : IObjectTypeService
    {
        private IObjectTypeRepository objectTypeRepository;

        public ObjectTypeService(IObjectTypeRepository objectTypeRepository)
        {
            this.objectTypeRepository = objectTypeRepository;
        }

        public async Task<IEnumerable<object>> GetSpecificClassSuggestionsAsync(IEnumerable<int> classIds, CancellationToken cancellationToken = default)
        {
            IEnumerable<object> task = await objectTypeRepository.GetSpecificClassSuggestionsAsync(classIds, cancellationToken);
            return task;
        }
    }
}
