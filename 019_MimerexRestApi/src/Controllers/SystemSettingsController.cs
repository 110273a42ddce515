/*
 * Builds one SystemProperties record from three separate reads of the system settings service,
 * with no query options and no caching in the controller.
 */
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Services.Common.Interfaces;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The database's version, locale and Entra tenant, as one record.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDOrAMEnterpriseApiOrSnmp)]
    public class SystemSettingsController : BaseApiController
    {
        private readonly ISystemSettingsService systemSettingsService;

        public SystemSettingsController(ISystemSettingsService systemSettingsService)
        {
            this.systemSettingsService = systemSettingsService;
        }

        public SystemProperties Get()
        {
            // Each property comes from its own synchronous call, so a new value in the record
            // needs both a service read and an assignment here.
            return new SystemProperties
            {
                DbVersion = systemSettingsService.GetDbVersion(),
                AzureTenantId = systemSettingsService.GetAzureTenantId(),
                DbLocaleId = systemSettingsService.GetDbLocaleId()
            };
        }
    }
}
