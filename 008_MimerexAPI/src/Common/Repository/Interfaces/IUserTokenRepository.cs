/*
 * Stores one token per person and scope, and purges every token that expired before a given time.
 */
using Mimerex.API.Common.Model.Database;
using System;

namespace Mimerex.API.Common.Repository.Interfaces
{
    internal interface IUserTokenRepository
    {
        void ClearTokensExpiredBefore(DateTime expirationBoundary);

        Token GetUserTokenForScope(int personId, string scope);

        void SetUserTokenForScope(Token token);
    }
}
