/*
 * Looks up the transfer confirm type that a person used on their most recently created document
 * that has not been removed.
 */
using System.Linq;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Mimerex.WebApp.Infrastructure.Data;

namespace Mimerex.WebApp.Repository.AM
{
    public class ObjectPrintRepository : IObjectPrintRepository
    {

        public int GetLastUsedConfirmType(int personId)
        {
            var sql = @"select top 1 TransferConfirmTypeId from tblDocument
where liCreatedPersonId = @personId and dteRemoved is null
order by CreatedDate desc";

            using (var scope = ConnectionScope.Get())
            {
                var result = scope.Connection.Query<int>(sql, new { personId }, transaction: scope.Transaction);
                // FirstOrDefault yields 0 when the person has no such document.
                return result.FirstOrDefault();
            }
        }

    }
}
