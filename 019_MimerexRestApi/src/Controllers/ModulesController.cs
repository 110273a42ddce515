/*
 * Lists the activated modules by taking every value of the module enum, keeping those the
 * activation key service reports as activated and pairing each id with its official name.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Controllers
{
    /// <summary>
    /// The modules the activation key activates, by number and official name.
    /// </summary>
    [RequiredModule(RequiredModuleAttribute.ModulesCombination.SDorAMEnterpriseApiOrTAOrOA)]
    public class ModulesController : BaseApiController
    {
        private readonly IActivationKeyService activationKeyService;

        public ModulesController(IActivationKeyService activationKeyService)
        {
            this.activationKeyService = activationKeyService;
        }

        public IEnumerable<Module> Get()
        {
            // Enum.GetValues returns one entry per named constant, so aliases sharing a value
            // would repeat; Distinct keeps each module once, and ToList runs the activation checks
            // before the method returns.
            return Enum.GetValues<ModuleInfo.ModuleId>().Distinct()
                .Where(activationKeyService.IsModuleActivated)
                .Select(id => new Module { Id = (int)id, Name = ModuleInfo.GetOfficialName(id) })
                .ToList();
        }
    }
}
