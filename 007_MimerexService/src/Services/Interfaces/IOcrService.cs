using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for computing image vectors using the Azure Computer Vision API.
    /// </summary>
    /// <remarks>
    /// Provides methods to retrieve an API client and compute vectors for image files stored in the file cabinet (imcAct category).
    /// </remarks>
    public interface IOcrService
    {
        /// <summary>
        /// Computes vectors for new images, limited by the AzureComputerVision settings.
        /// </summary>
        Task ProcessNewImagesAsync(CancellationToken cancellationToken);
    }
}
