/*
 * Object sorting contract with a pass over all objects and a narrower pass over specific objects.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    internal interface IAutomaticObjectSortingService
    {
        Task SortAllObjectsAsync(CancellationToken cancellationToken);

        Task SortSpecificObjectsAsync(CancellationToken cancellationToken);
    }
}
