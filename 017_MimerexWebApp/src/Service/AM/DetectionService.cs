/*
 * Loads and saves agent detection settings. It combines values from a DetectionRepository it
 * creates itself with two DbProperty values: the agent authentication code and whether new
 * computers are created. Saving writes those properties, the keep-only-one-detection restriction
 * and, unless SaaS settings are hidden, the remaining repository settings, all within one
 * transaction.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;

namespace Mimerex.WebApp.Service.AM
{
    public class DetectionService : Interfaces.IDetectionService
    {
        public IDetectionRepository detectionRepository = new DetectionRepository();

        public DetectionModel GetDetectionSettings()
        {
            // The two DbProperty values overwrite whatever the repository placed in those fields.
            DetectionModel detectionSettings = detectionRepository.GetDetectionSettings();
            detectionSettings.AgentAuthCode = DbProperty.AssetManagement_WebServiceAgentAuthCode;
            detectionSettings.CreateNewComputers = DbProperty.AssetManagement_Agent_CreateNewComputers;

            return detectionSettings;
        }

        public void UploadDetectionSettings(DetectionModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                DbProperty.AssetManagement_WebServiceAgentAuthCode = model.AgentAuthCode;
                DbProperty.AssetManagement_Agent_CreateNewComputers = model.CreateNewComputers;

                this.detectionRepository.UpdateDetectionCountRestrictionSettings(model.KeepOnlyOneDetection);

                // With SaaS_HideSettings set, only the auth code, the new-computer flag and the
                // detection count restriction are saved; the model's other fields are ignored.
                if (!DbProperty.SaaS_HideSettings)
                    this.detectionRepository.UploadDetectionSettings(model);

                scope.CommitTransaction();
            }
        }
    }
}
