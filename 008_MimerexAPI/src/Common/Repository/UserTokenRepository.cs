/*
 * Keeps per-person, per-scope tokens in the Token table. Setting a token deletes any existing row
 * for that person and scope, then inserts the new one, so it replaces rather than adds. Reading
 * returns the first match or null. A cleanup method removes tokens that expire before a given
 * boundary.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.API.Common.Repository
{
    internal class UserTokenRepository : RepositoryBase, IUserTokenRepository
    {

        public UserTokenRepository(IDbContext dbContext) : base(dbContext)
        { }

        public void SetUserTokenForScope(Token token)
        {
            using (var scope = dbContext.GetScope())
            {
                // DeleteTokenForScope opens its own scope from the same context inside this one.
                // The delete must run before the insert, or the old token would stay alongside the
                // new one.
                DeleteTokenForScope(token.PersonId, token.Scope);
                scope.Connection.Insert(token, scope.Transaction);
            }
        }

        void DeleteTokenForScope(int personId, string scope)
        {
            using (var connScope = dbContext.GetScope())
            {
                connScope.Connection.Execute("DELETE FROM Token WHERE PersonId = @personId AND Scope = @scope", new { personId, scope }, connScope.Transaction);
            }
        }

        public Token GetUserTokenForScope(int personId, string scope)
        {
            using (var connScope = dbContext.GetScope())
            {
                // TOP 1 with QueryFirstOrDefault gives null when the person has no token for the
                // scope.
                Token token = connScope.Connection.QueryFirstOrDefault<Token>("SELECT TOP 1 * FROM Token WHERE PersonId = @personId AND Scope = @scope", new { personId, scope }, connScope.Transaction);
                return token;
            }
        }

        public void ClearTokensExpiredBefore(DateTime expirationBoundary)
        {
            using (var connScope = dbContext.GetScope())
            {
                // The comparison is strict, so a token that expires exactly at the boundary is
                // kept.
                connScope.Connection.Execute("DELETE FROM Token WHERE Expiration < @expirationBoundary", new { expirationBoundary }, connScope.Transaction);
            }
        }
    }
}
