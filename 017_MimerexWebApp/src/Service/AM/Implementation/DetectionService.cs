/*
 * Loads and saves the asset detection settings, split between the detection repository and
 * DbProperty values. The agent auth code and the create-new-computers flag are kept in DbProperty,
 * and the rest goes through the repository.
 */
using System.Net.Http;
using System.Text.Json;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    /// <summary>
    /// Implementation of IDetectionService
    /// </summary>
    public class DetectionService : IDetectionService
    {
        /// <summary>
        /// Created directly rather than injected, so each service instance has its own repository.
        /// </summary>
        public IDetectionRepository detectionRepository = new DetectionRepository();

        /// <summary>
        /// Get active detection settings
        /// </summary>
        /// <returns>DetectionSettings</returns>
        public DetectionModel GetDetectionSettings()
        {
            DetectionModel model = detectionRepository.GetDetectionSettings();
            // These two values overwrite whatever the repository put into the model.
            model.AgentAuthCode = DbProperty.AssetManagement_WebServiceAgentAuthCode;
            model.CreateNewComputers = DbProperty.AssetManagement_Agent_CreateNewComputers;

            return model;
        }

        /// <summary>
        /// Update detection settings
        /// </summary>
        /// <param name="model">DetectionSettings</param>
        public void UploadDetectionSettings(DetectionModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                DbProperty.AssetManagement_WebServiceAgentAuthCode = model.AgentAuthCode;
                DbProperty.AssetManagement_Agent_CreateNewComputers = model.CreateNewComputers;

                detectionRepository.UpdateDetectionCountRestrictionSettings(model.KeepOnlyOneDetection);

                // When SaaS_HideSettings is set, only the two properties and the
                // keep-only-one-detection setting are saved, and the rest of the model is ignored.
                if (!DbProperty.SaaS_HideSettings)
                {
                    detectionRepository.UploadDetectionSettings(model);
                }

                scope.CommitTransaction();
            }
        }
    }
}
