/*
 * Tags the current database session with a person id and a UTC timestamp, using spSetContextInfo.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.Common
{
    public class UtilsRepository : IUtilsRepository
    {
        public void SetContextInfo(int personId)
        {
            // GETUTCDATE is evaluated on the database server, so the timestamp comes from the
            // server clock rather than the application clock.
            var procedure = @"declare @date datetime = GETUTCDATE()
                            exec spSetContextInfo @personId, @date";
            using (var scope = ConnectionScope.Get())
                scope.Connection.Execute(procedure, new { personId }, scope.Transaction);
        }
    }
}
