/*
 * Tells the REST layer whether asset assignments need a reception confirmation, passing the
 * question to its repository.
 */
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.AM
{
    public class AssetAssignmentService : BaseService, IAssetAssignmentService
    {
        private readonly IAssetAssignmentRepository assetAssignmentRepository;

        public AssetAssignmentService(IAssetAssignmentRepository assetAssignmentRepository)
        {
            this.assetAssignmentRepository = assetAssignmentRepository;
        }

        #region IAssetAssignmentService Implements

        /// <summary>
        /// Each call goes to the repository; nothing is cached in this service.
        /// </summary>
        public bool IsReceptionConfirmationRequired()
        {
            return assetAssignmentRepository.IsReceptionConfirmationRequired();
        }

        #endregion
    }
}
