/*
 * Reports usage statistics on non-removed and recently signed documents by running read-only count
 * queries against tblDocument. Each method opens its own connection scope, runs one query with the
 * scope's transaction and the caller's cancellation token, and turns the raw counts into a flag, a
 * per-kind breakdown or a single number. The methods share no state, so they can be called in any
 * order.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.Context;
using Mimerex.Service.Models.Telemetry;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Implementation
{
    public class AMDocumentRepository : RepositoryBase, IAMDocumentRepository
    {
        public AMDocumentRepository(ILogger<AMDocumentRepository> logger) : base(logger) { }

        public async Task<bool> IsSigningOverWebUsedAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();

            string sql = @"
                select count(1) cnt from tblDocument
                where TransferConfirmTypeId = 2
	                and dteRemoved is null";

            // A COUNT query always returns exactly one row, so QueryFirstOrDefault yields that
            // count rather than the default. For example, three matching rows give usage 3, and
            // the method returns true.
            int usage = await scope.Connection.QueryFirstOrDefaultAsync<int>(
                new CommandDefinition(sql,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            return usage > 0;
        }

        public async Task<DocumentTypes> GetDocumentsByTypeAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // Removed rows are excluded before grouping, so each result row holds the live count
            // for one document kind.
            var sql = @"SELECT lintDocumentKindId, COUNT(*) AS Count
                                 FROM tblDocument
                                 WHERE dteRemoved IS NULL
                                 GROUP BY lintDocumentKindId";

            var groupbyResult = await scope.Connection.QueryAsync<(int lintDocumentKindId, int Count)>(
                new CommandDefinition(sql,
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));

            var result = new DocumentTypes();

            // Kinds with no live documents produce no row, so their properties keep whatever value
            // DocumentTypes starts with. Ids outside 1 to 7 fall through the switch and are
            // dropped. For example, rows (1, 5) and (6, 2) set Invoice to 5 and Contract to 2 and
            // leave every other property untouched.
            foreach (var row in groupbyResult)
            {
                switch (row.lintDocumentKindId)
                {
                    case 1: // Invoice
                        result.Invoice = row.Count;
                        break;
                    case 2: // TransferProtocol
                        result.TransferProtocol = row.Count;
                        break;
                    case 3: // GeneralDocument
                        result.GeneralDocument = row.Count;
                        break;
                    case 4: // CertificateOfHandover
                        result.Certificate = row.Count;
                        break;
                    case 5: // LicenseAgreement
                        result.LicenseAgreement = row.Count;
                        break;
                    case 6: // Contract
                        result.Contract = row.Count;
                        break;
                    case 7: // DeliveryNote
                        result.DeliveryNote = row.Count;
                        break;
                }
            }

            return result; 
        }

        public async Task<int> SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType transferConfirmType, CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            using var scope = MimerexContext.GetConnectionScope();
            // The window is measured from the current UTC time back one year. Rows with a null
            // SignDate fail the comparison and are never counted.
            var sql = @"
                SELECT COUNT(*) FROM tblDocument
                WHERE SignDate >= DATEADD(YEAR, -1, GETUTCDATE())
                    AND TransferConfirmTypeId = @TransferConfirmTypeId";
            // The enum is cast to int so it can be compared with the integer TransferConfirmTypeId
            // column. QuerySingle fits here because COUNT always returns one row.
            return await scope.Connection.QuerySingleAsync<int>(
                new CommandDefinition(sql,
                parameters: new { TransferConfirmTypeId = (int)transferConfirmType },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken));
        }
    }
}
