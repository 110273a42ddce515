/*
 * Asks a stored procedure how long to delay a login attempt, given the attempt count.
 */
using System.Data;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Authentication.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common.Authentication
{
    public class LoginRepository : ILoginRepository
    {
        public int GetLoginProtectionDelay(int loginTry)
        {
            using var scope = ConnectionScope.Get();

            // Returns the procedure's first scalar result. When it returns no row,
            // QueryFirstOrDefault<int> yields 0.
            return scope.Connection.QueryFirstOrDefault<int>("spWebAppLoginDelay", new { loginTry }, scope.Transaction, commandType: CommandType.StoredProcedure);
        }
    }
}
