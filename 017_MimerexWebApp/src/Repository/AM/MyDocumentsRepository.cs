/*
 * Reads a localized heading string and a per-user document count, running each query in its own
 * ConnectionScope with that scope's transaction.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using System.Linq;

namespace Mimerex.WebApp.Repository.AM {
    public class MyDocumentsRepository : IMyDocumentsRepository {
        public string GetLocalizedHeading(int localeId) {
            string query = $"SELECT LocalizedStringValue FROM vPropertyLoc WHERE sProperty='AM.MyDocumentsWorkflowText' AND LocaleId=@localeId";

            // FirstOrDefault yields null when no localized string exists for the locale.
            using (var scope = ConnectionScope.Get())
                return scope.Connection.Query<string>(query, new { localeId }, scope.Transaction).FirstOrDefault();
        }

        public int GetUserProtocolsCount(int userNodeId) {
            // Counts documents that are not removed, whose lintDocumentKindId is 2, and where the
            // user's node is either the source or the destination.
            string query = $@"select count(*) cnt from wDocument
                            join tDocument D on D.AMDocumentId = id
                            where dteRemoved is null and lintDocumentKindId = 2 and (lintDestNodeId = @userNodeId or lintSrcNodeId = @userNodeId)";

            // count(*) always returns exactly one row, so the result is 0 when nothing matches.
            using (var scope = ConnectionScope.Get())
                return scope.Connection.Query<int>(query, new { userNodeId }, scope.Transaction).FirstOrDefault();
        }
    }
}
