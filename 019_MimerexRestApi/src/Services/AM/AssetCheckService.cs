/*
 * Tells the REST layer whether asset confirmation by responsible users is active, passing the
 * question to its repository.
 */
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.AM
{
    public class AssetCheckService : BaseService, IAssetCheckService
    {
        private readonly IAssetCheckRepository assetCheckRepository;

        public AssetCheckService(IAssetCheckRepository assetCheckRepository)
        {
            this.assetCheckRepository = assetCheckRepository;
        }

        #region IAssetCheckService Implements

        /// <summary>
        /// Each call goes to the repository; this service keeps no state besides it.
        /// </summary>
        public bool IsAssetConfirmationByResponsibleUsersActive()
        {
             return assetCheckRepository.IsAssetConfirmationByResponsibleUsersActive();
        }

        #endregion
    }
}
