using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using DbPropertyRepository = Mimerex.API.Common.Repository.Interfaces.IPropertyRepository;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The asset management settings a client of the API needs (the SNMP scanner reads whether
    /// computers are named with their domain), as one record.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.AmEnterpriseApiOrSnmp)]
    public class AssetSettingsController : BaseApiController
    {
        private readonly DbPropertyRepository propertyRepository;

        public AssetSettingsController(DbPropertyRepository propertyRepository)
        {
            this.propertyRepository = propertyRepository;
        }

        public AssetSettings Get()
        {
            return new AssetSettings
            {
                CreateComputersWithDomainName = propertyRepository.AM_ShowDomainInComputerName.Value
            };
        }
    }
}
