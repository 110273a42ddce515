/*
 * Updates the tblLog rows that point at a kind, inside the scope's transaction.
 */
using Dapper;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;

namespace Mimerex.WebApp.Repository.AM;

public class LogRepository : ILogRepository {
    public void SetRemovedDateForKind(int kindId) {
        using (var scope = ConnectionScope.Get()) {
            // The timestamp comes from the database server clock in UTC, and the remover is the
            // current person.
            scope.Connection.Execute(@"UPDATE tblLog SET RemovedDate = GETUTCDATE(), RemovedByPersonId = @personId WHERE KindId = @kindId", new { personId = PersonPrincipal.CurrentPersonId, kindId }, scope.Transaction);
        }
    }
    public void RemoveReferenceForKind(int kindId) {
        using (var scope = ConnectionScope.Get()) {
            // Matches on the same KindId as SetRemovedDateForKind, so calling this first leaves
            // nothing for that method to stamp.
            scope.Connection.Execute(@"UPDATE tblLog SET KindId = null WHERE KindId = @kindId", new { kindId }, scope.Transaction);
        }
    }
}
