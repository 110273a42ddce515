/*
 * Declares one parameterless read that returns an ActivationKey.ActivationKey object.
 */
using Mimerex.ActivationKey;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IActivationKeyRepository
{
    ActivationKey.ActivationKey Get();
}
