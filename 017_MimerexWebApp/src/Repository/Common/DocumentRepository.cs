/*
 * Fetches tDocument rows whose caller-named column equals the given id and adds each document's
 * stored byte length as attachmentSize. The column name is bracket-quoted with any ] doubled, so
 * it is read as a single identifier.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common;

public class DocumentRepository : IDocumentRepository
{
    public IEnumerable<tDocument> GetDocumentsByColumnName(string columnName, int columnId)
    {
        var sql = @$"
					SELECT *, CAST(DATALENGTH([oDocument]) AS INT) AS attachmentSize FROM tDocument WHERE [{columnName?.Replace("]", "]]")}] = @columnId";

        using (ScopeInfo scope = ConnectionScope.Get())
        {
            return scope.Connection.Query<tDocument>(sql, new { columnId }, scope.Transaction);
        }
    }
}
