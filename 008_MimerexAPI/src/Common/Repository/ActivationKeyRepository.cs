/*
 * Loads the activation key through the database context's legacy connection and transaction,
 * returning a new ActivationKey filled in by its own LoadKey call.
 */
using Mimerex.ActivationKey;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository
{
    internal class ActivationKeyRepository(IDbContext dbContext) : RepositoryBase(dbContext), IActivationKeyRepository
    {
        public ActivationKey.ActivationKey Get()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            var activationKey = new ActivationKey.ActivationKey();
            activationKey.LoadKey(scope.LegacyConnection, scope.LegacyTransaction);

            return activationKey;
        }
    }
}
