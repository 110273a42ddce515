/*
 * Reads and writes asset-management documents with Dapper over the scope from the injected
 * context: single-row CRUD goes through the base-class helpers, while bulk folder moves, folder
 * listing, linking of licenses, objects and attachments, and the statistics counts use
 * hand-written SQL. Every method opens its own scope and passes the scope's connection and
 * transaction to Dapper, so calls made inside a caller's transaction run in it. List parameters
 * are bound with Dapper's `in @list` expansion, so an empty list matches no rows.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository;

internal class AMDocumentRepository : RepositoryBase, IAMDocumentRepository
{
    public AMDocumentRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// The id that `Create` returns is cast to int and passed back as the new document's key.
    /// </summary>
    public int Insert(tblDocument document)
    {
		Log.Trace("");

        return (int) Create(document);
    }

    /// <summary>
    /// Moves every listed document to one folder in a single statement. Ids with no matching row
    /// are skipped without error.
    /// </summary>
    public void BulkDocumentFolderChange(IEnumerable<int> documentIds, int documentFolderId)
    {
		Log.Trace("{DocumentIdsCount} {DocumentFolderId}", documentIds?.Count() ?? 0, documentFolderId);

        const string query = "update tblDocument set DocumentFolderId = @documentFolderId where id in @documentIds";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(query, new { documentIds, documentFolderId }, scope.Transaction);
    }

    public tblDocument? GetById(int id)
    {
		Log.Trace("{Id}", id);

        return Get<tblDocument>(id);
    }

    public IEnumerable<DocumentFolder> GetDocumentFolders(int? personId = null)
    {
		Log.Trace("{PersonId}", personId);

        // With no person given, the join is omitted and every folder is returned. Otherwise only
        // folders on which the person has CanModify, either directly or through one of their
        // roles, are kept. The subquery's `distinct` means a folder granted both ways, or by
        // several roles, joins once.
        var personIdFilter = personId == null ? "" : @"  join (
	            select distinct DFR.DocumentFolderId
	            from DocumentFolderRight as DFR
	            left join tRolePerson RP on RP.liRolePersonRoleId = DFR.RoleId
	            where (DFR.PersonId = @personId or RP.liRolePersonPersonId = @personId) 
		            and DFR.CanModify = 1 
            ) as rights on rights.DocumentFolderId = DF.id ";

		var query = $@"select distinct DF.* 
            from DocumentFolder DF
            {personIdFilter}";

        using var scope = dbContext.GetScope();
        return scope.Connection.Query<DocumentFolder>(query, new { personId }, scope.Transaction);
    }

    public void Update(tblDocument document)
    {
		Log.Trace("");

        Update<tblDocument>(document);
    }

    /// <summary>
    /// Adds a link for each license id that exists in tblLicHist and is not yet linked to document
    /// `id`. Ids that are unknown or already linked are skipped, so calling it again with the same
    /// ids adds nothing. The insert has no column list, so the select's two columns must match
    /// LicHistDocument's column order.
    /// </summary>
    public void LinkLicenses(int id, IEnumerable<int> licenseIds)
    {
		Log.Trace("{Id} {LicenseIdsCount}", id, licenseIds?.Count() ?? 0);

        const string query = @"insert into LicHistDocument 
	                            select intLicHistId as LicHistId, @id as AMDocumentId from tblLicHist where 
                                 intLicHistId in @licenseIds and 
                                intLicHistId not in (select LicHistId from LicHistDocument where AMDocumentId = @id)";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(query, new { id, licenseIds }, scope.Transaction);
    }

    public void LinkObjects(int id, IEnumerable<int> objectIds)
    {
		Log.Trace("{Id} {ObjectIdsCount}", id, objectIds?.Count() ?? 0);

        // Two statements run in one batch. First, links are inserted for objects that have no row
        // at all. Second, links that were soft-removed are revived by clearing the removal fields.
        // The insert's `not in` check also counts removed rows, which is why a removed link is
        // restored rather than duplicated.
        const string query = @"insert into NodeDocument (lintNodeId,AMDocumentId) 
	            select intNodeId as lintNodeId,@id as AMDocumentId
		        from tblNode where intNodeId in @objectIds and intNodeId not in (select lintNodeId from NodeDocument where AMDocumentId = @id)
                
                update NodeDocument set RemovedByPersonId = null, RemovedDate = null 
                where AMDocumentId = @id and lintNodeId in @objectIds and RemovedByPersonId is not null
                ";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(query, new { id, objectIds }, scope.Transaction);
    }

    public void LinkAttachments(int id, IEnumerable<int> attachmentIds)
    {
		Log.Trace("{Id} {AttachmentIdsCount}", id, attachmentIds?.Count() ?? 0);
			
        // Attachments are linked by overwriting their AMDocumentId, so an attachment already on
        // another document moves to this one.
        const string query = "update tDocument set AMDocumentId = @id where iDocumentId in @attachmentIds";

        using var scope = dbContext.GetScope();
        scope.Connection.Execute(query, new { attachmentIds, id }, scope.Transaction);
    }

    public async Task<DocumentTypes> GetDocumentsByTypeAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();

        // Removed documents are excluded. Each kind returns one row with its count.
        const string sql = @"SELECT lintDocumentKindId, COUNT(*) AS Count
                                 FROM tblDocument
                                 WHERE dteRemoved IS NULL
                                 GROUP BY lintDocumentKindId";

        var data = await scope.Connection.QueryAsync<(int KindId, int Count)>(
            new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));

        var doc = new DocumentTypes();

        foreach (var item in data)
        {
            // Kind ids outside 1–7 are ignored, and kinds with no rows keep the value
            // DocumentTypes starts with. For example, rows (1, 5) and (3, 2) set Invoice = 5 and
            // GeneralDocument = 2.
            switch (item.KindId)
            {
                case 1: doc.Invoice = item.Count; break;
                case 2: doc.TransferProtocol = item.Count; break;
                case 3: doc.GeneralDocument = item.Count; break;
                case 4: doc.Certificate = item.Count; break;
                case 5: doc.LicenseAgreement = item.Count; break;
                case 6: doc.Contract = item.Count; break;
                case 7: doc.DeliveryNote = item.Count; break;
            }
        }

        return doc;
    }

    public async Task<int> SignedDocumentsLastYearAsync(ObjectsPrintModel.TransferConfirmType transferConfirmType, CancellationToken cancellationToken)
    {
        Log.Trace("{TransferConfirmType}", transferConfirmType);
        using var scope = dbContext.GetScope();

        // The one-year window is measured back from the database server's current UTC time. There
        // is no dteRemoved filter here, so removed documents are counted too.
        const string query = @"
                SELECT COUNT(*) FROM tblDocument
                WHERE SignDate >= DATEADD(YEAR, -1, GETUTCDATE())
                    AND TransferConfirmTypeId = @TransferConfirmTypeId";

        var param = new
        {
            TransferConfirmTypeId = (int)transferConfirmType
        };

        return await scope.Connection.QuerySingleAsync<int>(new CommandDefinition(query, param, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<bool> IsSigningOverWebUsedAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();

        const string query = @"
                select count(1) cnt from tblDocument
                where TransferConfirmTypeId = 2
	                and dteRemoved is null";

        // A count of zero, or a missing row (which QueryFirstOrDefault maps to 0), gives false.
        return await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(query, transaction: scope.Transaction, cancellationToken: cancellationToken)) > 0;
    }
}
