using Mimerex.ActivationKey;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IActivationKeyRepository
{
    ActivationKey.ActivationKey Get();
}
