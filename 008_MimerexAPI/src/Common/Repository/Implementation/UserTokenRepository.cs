/*
 * Stores, reads and purges per-person tokens in the Token table, keyed by person id and scope
 * string, each through its own dbContext scope.
 */
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class UserTokenRepository : RepositoryBase, IUserTokenRepository
    {
        public UserTokenRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public void SetUserTokenForScope(Token token)
        {            
            using var scope = dbContext.GetScope();


            // The delete runs before the insert, so the new token replaces any earlier one for the
            // same person and scope. In the reverse order the new row would be deleted too.
            DeleteTokenForScope(token.PersonId, token.Scope);

            scope.Connection.Insert(token, scope.Transaction);
        }

        private void DeleteTokenForScope(int personId, string scope)
        {
            using var uow = dbContext.GetScope();
            uow.Connection.Execute("DELETE FROM Token WHERE PersonId = @personId AND Scope = @scope", new { personId, scope }, uow.Transaction);
        }

        public Token GetUserTokenForScope(int personId, string scope)
        {
            using var uow = dbContext.GetScope();

            // Returns null when the person has no token for that scope.
            return uow.Connection.QueryFirstOrDefault<Token>("SELECT TOP 1 * FROM Token WHERE PersonId = @personId AND Scope = @scope", new { personId, scope }, uow.Transaction);
        }

        public void ClearTokensExpiredBefore(DateTime expirationBoundary)
        {   
            using var uow = dbContext.GetScope();

            // The comparison is strict, so tokens that expire exactly at the boundary are kept.
            uow.Connection.Execute("DELETE FROM Token WHERE Expiration < @expirationBoundary", new { expirationBoundary }, uow.Transaction);
        }
    }
}
