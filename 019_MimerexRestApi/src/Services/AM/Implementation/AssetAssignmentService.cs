/*
 * Tells callers whether asset assignments require reception confirmation by passing the question
 * straight to the repository.
 */
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common.Implementation;

namespace Mimerex.RestApi.Services.AM.Implementation
{
    public class AssetAssignmentService : BaseService, IAssetAssignmentService
    {
        readonly IAssetAssignmentRepository assetAssignmentRepository;

        public AssetAssignmentService(IAssetAssignmentRepository assetAssignmentRepository)
        {
            this.assetAssignmentRepository = assetAssignmentRepository;
        }

        /// <summary>
        /// Adds no logic of its own; the result is whatever the repository returns.
        /// </summary>
        public bool IsReceptionConfirmationRequired()
        {
            return this.assetAssignmentRepository.IsReceptionConfirmationRequired();
        }
    }
}
