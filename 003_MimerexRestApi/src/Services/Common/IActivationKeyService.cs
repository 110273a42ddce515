/*
 * Returns the activation key and whether a numbered module is activated.
 */
using Mimerex.ActivationKey;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IActivationKeyService
    {
        ActivationKey.ActivationKey GetActivationKey();
        bool IsModuleActivated(int moduleNo);
    }
}
