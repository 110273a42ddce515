/*
 * Declares reading the activation key and checking whether a numbered module is activated.
 */
namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface IActivationKeyService
{
    Mimerex.ActivationKey.ActivationKey GetActivationKey();
    bool IsModuleActivated(int moduleNo);
}
