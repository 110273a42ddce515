/*
 * Stores, reads and updates tDocument rows using Dapper SQL and Dapper.Contrib entity methods.
 * Each method opens a scope from the context and passes that scope's transaction to its command.
 * Uploaded attachments are read fully into memory as bytes before insertion. The lookup methods
 * run in two steps: they first gather matching ids into a session temp table, then join back to
 * tDocument to return whole rows. The single-column update methods set one field on the row with
 * the given id and do nothing when that id is absent.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Represents a repository class within an Mimerex API that enables data access operations for tDocument.
    /// </summary>
    internal class DocumentRepository : RepositoryBase, IDocumentRepository
    {
        public DocumentRepository(Mimerex.Context.DB.IDbContext dbContext)
            : base(dbContext)
        {
        }

        public string GetNameById(int documentId)
        {
            Log.Trace("{DocumentId}", documentId);
            using var scope = this.dbContext.GetScope();
            return scope.Connection.ExecuteScalar<string>(
                @"SELECT sDocument FROM tDocument WHERE iDocumentId = @documentId", new { documentId }, scope.Transaction);
        }

        /// <summary>
        /// Maps an attachment onto a new tDocument. Created is stamped in UTC, and
        /// CreatedByPersonId stays null unless a person is given.
        /// </summary>
        public int Insert(IAttachment document, int? personId = null)
        {
            Log.Trace("{Document} {PersonId}", document, personId);
            var db_document = new tDocument
            {
                sDocument = document.Name,
                sDocumentContentType = document.ContentType,
                Url = document.Url,
                Created = DateTime.UtcNow,
                CreatedByPersonId = personId
            };

            // A null stream is allowed by using and is simply not disposed; in that case oDocument
            // is left unset and the row is inserted without content.
            using (var stream = document.GetStream())
            if (stream != null)
                {
                using (var memoryStream = new MemoryStream())
                {
                    // Copies the whole stream into memory, so the full attachment size is held as
                    // a byte array before the insert.
                    stream.CopyTo(memoryStream);
                    db_document.oDocument = memoryStream.ToArray();
                }
            }

            using var scope = this.dbContext.GetScope();
            // Dapper.Contrib writes the generated identity back into the entity's key property,
            // which the following lines read.
            scope.Connection.Insert(db_document, scope.Transaction);
            Log.Debug("Inserted document id={0}", db_document.iDocumentId);
            // Reads the id from the entity after the insert rather than from the return value of
            // Insert.
            return db_document.iDocumentId;
        }

        public int Insert(tDocument document)
        {
            Log.Trace("{Document}", document);
            using var scope = this.dbContext.GetScope();
            // Dapper.Contrib returns the new identity as a long; it is cast to int here.
            var documentId = scope.Connection.Insert(document, scope.Transaction);
            return (int)documentId;
        }

        public async Task<int> InsertAsync(tDocument document, CancellationToken cancellationToken)
        {
            Log.Trace("{Document}", document);
            // Cancellation is checked only once, before the scope opens. InsertAsync is given no
            // token, so a started insert runs to completion.
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = this.dbContext.GetScope();
            return await scope.Connection.InsertAsync(document, scope.Transaction);
        }

        /// <summary>
        /// Updates at most the row with this id and reports nothing; a missing id affects no rows
        /// and raises no error. UpdateApprovalItemId, UpdateEmbededImage and
        /// UpdateSolverInstructionsTicketStateId behave the same way.
        /// </summary>
        public void UpdateActId(int documentId, int actId)
        {
            Log.Trace("{DocumentId} {ActId}", documentId, actId);
            using var scope = this.dbContext.GetScope();
            scope.Connection.Execute(
                @"
                    UPDATE tDocument SET liDocumentActId = @actId WHERE iDocumentId = @documentId", new { actId, documentId }, scope.Transaction);
        }

        public void UpdateApprovalItemId(int documentId, int approvalItemId)
        {
            Log.Trace("{DocumentId} {ApprovalItemId}", documentId, approvalItemId);
            using var scope = this.dbContext.GetScope();
            scope.Connection.Execute(
                @"
                    UPDATE tDocument SET HdTicketApprovalItemId = @approvalItemId WHERE iDocumentId = @documentId", new { approvalItemId, documentId }, scope.Transaction);
        }

        public void UpdateEmbededImage(int documentId, bool value)
        {
            Log.Trace("{DocumentId} {Value}", documentId, value);
            using var scope = this.dbContext.GetScope();
            scope.Connection.Execute(
                @"
                    UPDATE tDocument SET EmbededImage = @value WHERE iDocumentId = @documentId", new { value, documentId }, scope.Transaction);
        }

        /// <summary>
        /// Returns all documents related to act
        /// </summary>
        public IEnumerable<tDocument> GetByAct(int actId, bool includeEmbeddedImages = true)
        {
            // When includeEmbeddedImages is false, only rows with EmbededImage = 0 qualify, so
            // rows where that column is NULL are excluded as well.
            Log.Trace("{ActId} {IncludeEmbeddedImages}", actId, includeEmbeddedImages);
            using var scope = this.dbContext.GetScope();
            // Any #gba left in the session, for example from an earlier call on the same
            // connection, is dropped before being recreated, so repeated calls do not fail on
            // create table. Dapper's Query buffers by default, so the rows are read before the
            // scope is disposed on return.
            return scope.Connection.Query<tDocument>(
                @"
                    if object_id('tempdb..#gba') is not null
	                    drop table #gba

                    create table #gba (iDocumentId int primary key)
                    insert #gba (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE liDocumentActId = @actId AND (@includeEmbeddedImages = 1 OR EmbededImage = 0)

                    SELECT *
                    FROM tDocument T
                    JOIN #gba ON #gba.iDocumentId = T.iDocumentId",
                new { actId, includeEmbeddedImages },
                scope.Transaction);
        }

        /// <summary>
        /// Returns all documents related to the ticket template
        /// </summary>
        public IEnumerable<tDocument> GetByTicketTemplate(int templateId, bool includeEmbeddedImages = true)
        {
            Log.Trace("{TemplateId} {IncludeEmbeddedImages}", templateId, includeEmbeddedImages);
            using var scope = this.dbContext.GetScope();
            return scope.Connection.Query<tDocument>(
                @"
                    if object_id('tempdb..#gbtt') is not null
	                    drop table #gbtt

                    create table #gbtt (iDocumentId int primary key)
                    insert #gbtt (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE TicketTemplateId = @templateId AND (@includeEmbeddedImages = 1 OR EmbededImage = 0)

                    SELECT *
                    FROM tDocument T
                    JOIN #gbtt ON #gbtt.iDocumentId = T.iDocumentId",
                new { templateId, includeEmbeddedImages },
                scope.Transaction);
        }

        /// <summary>
        /// Returns all documents related to AM document id
        /// </summary>
        public IEnumerable<tDocument> GetByAMDocumentId(int amDocumentId)
        {
            // Unlike GetByAct, there is no flag here: embedded images are always excluded.
            this.Log.Trace("{AmDocumentId}", amDocumentId);
            using var scope = this.dbContext.GetScope();
            return scope.Connection.Query<tDocument>(
                @"
                    if object_id('tempdb..#gbadi') is not null
	                    drop table #gbadi

                    create table #gbadi (iDocumentId int primary key)
                    insert #gbadi (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE AMDocumentId = @amDocumentId AND EmbededImage = 0

                    SELECT *
                    FROM tDocument T
                    JOIN #gbadi ON #gbadi.iDocumentId = T.iDocumentId", 
                new { amDocumentId },
                scope.Transaction);
        }

        /// <summary>
        /// Returns all documents related to the approval item
        /// </summary>
        public IEnumerable<tDocument> GetByApprovalItem(int approvalItemId, bool includeEmbeddedImages = true)
        {
            this.Log.Trace("{ApprovalItemId} {IncludeEmbeddedImages}", approvalItemId, includeEmbeddedImages);
            using var scope = this.dbContext.GetScope();
            return scope.Connection.Query<tDocument>(
                @"
                    if object_id('tempdb..#gbai') is not null
	                    drop table #gbai

                    create table #gbai (iDocumentId int primary key)
                    insert #gbai (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE HdTicketApprovalItemId = @approvalItemId AND (@includeEmbeddedImages = 1 OR EmbededImage = 0)

                    SELECT *
                    FROM tDocument T
                    JOIN #gbai ON #gbai.iDocumentId = T.iDocumentId",
                new { approvalItemId, includeEmbeddedImages },
                scope.Transaction);
        }

        /// <summary>
        /// Updates tDocument row
        /// </summary>
        public void Update(tDocument document)
        {
            // Delegates to the base class's generic Update for tDocument.
            this.Update<tDocument>(document);
        }

        public async Task UpdateAsync(tDocument document, CancellationToken cancellationToken)
        {
            // As in InsertAsync, the token is checked only before the update starts.
            // Dapper.Contrib matches the row by the entity's key property.
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = this.dbContext.GetScope();
            await scope.Connection.UpdateAsync(document, scope.Transaction);
        }

        /// <summary>
        /// Get document by id
        /// </summary>
        public tDocument GetById(int documentId)
        {
            return this.Get<tDocument>(documentId);
        }

        /// <summary>
        /// Updates and stores ticket state id for instructions
        /// </summary>
        public void UpdateSolverInstructionsTicketStateId(int documentId, int stateId)
        {
            Log.Trace("{DocumentId} {StateId}", documentId, stateId);
            using var scope = this.dbContext.GetScope();
            scope.Connection.Execute(
                @"
                    UPDATE tDocument SET SolverInstructionsTicketStateId = @stateId WHERE iDocumentId = @documentId", 
                new { stateId, documentId}, 
                scope.Transaction);
        }


        /// <summary>
        /// Dapper expands the id list into one parameter per element. An empty list deletes
        /// nothing. A null list is logged as a count of 0. The sequence is enumerated twice, once
        /// for the log and once for the command.
        /// </summary>
        public void Remove(IEnumerable<int> documentIds)
        {
            Log.Trace("{DocumentIdsCount}", documentIds?.Count() ?? 0);
            var sql = "DELETE FROM tDocument WHERE iDocumentId in @documentIds";
            using var scope = this.dbContext.GetScope();
            scope.Connection.Execute(sql, new { documentIds }, scope.Transaction);
        }

        /// <summary>
        /// Returns all documents related to DRI to process them
        /// </summary>
        public IEnumerable<tDocument> GetByRelatedTicketRuleId(int relatedTicketRuleId)
        {
            // Returns only rows with EmbededImage = 1, the opposite of GetByAMDocumentId. It
            // reuses the temp table name #gbadi, which the drop step clears first.
            Log.Trace("{RelatedTicketRuleId}", relatedTicketRuleId);
            using var scope = this.dbContext.GetScope();
            return scope.Connection.Query<tDocument>(
                @"
                    if object_id('tempdb..#gbadi') is not null
	                    drop table #gbadi

                    create table #gbadi (iDocumentId int primary key)
                    insert #gbadi (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE RelatedTicketRuleId = @relatedTicketRuleId AND EmbededImage = 1

                    SELECT *
                    FROM tDocument T
                    JOIN #gbadi ON #gbadi.iDocumentId = T.iDocumentId",
                new { relatedTicketRuleId },
                scope.Transaction);
        }

        /// <summary>
        /// Returns all documents related to printReportTemplate to process them
        /// </summary>
        public IEnumerable<tDocument> GetByPrintReportTemplateId(int printReportTemplateId)
        {
            // No EmbededImage filter is applied, so both embedded and non-embedded documents of
            // the template are returned.
            Log.Trace("{PrintReportTemplateId}", printReportTemplateId);
            using var scope = this.dbContext.GetScope();
            return scope.Connection.Query<tDocument>(
                @"
                    if object_id('tempdb..#gbadi') is not null
	                    drop table #gbadi

                    create table #gbadi (iDocumentId int primary key)
                    insert #gbadi (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE PrintReportTemplateId = @printReportTemplateId

                    SELECT *
                    FROM tDocument T
                    JOIN #gbadi ON #gbadi.iDocumentId = T.iDocumentId",
                new { printReportTemplateId },
                scope.Transaction);
        }

        /// <summary>
        /// Sets the same article id on every listed document in a single statement, using the same
        /// list expansion as Remove. Ids with no matching row are skipped silently.
        /// </summary>
        public async Task UpdateArticleIdBulkAsync(IEnumerable<int> documentIds, int articleId, CancellationToken cancellationToken)
        {
            Log.Trace("{DocumentIdsCount} {ArticleId}", documentIds?.Count() ?? 0, articleId);
            var sql = @"
                UPDATE tDocument
                SET liDocumentArticleId = @articleId
                WHERE iDocumentId IN @documentIds";
            // The command is awaited, so the scope stays open until it completes.
            using var scope = this.dbContext.GetScope();

            await scope.Connection.ExecuteAsync(
                    new CommandDefinition(sql, new { documentIds, articleId }, scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Overwrites UniqueGUID for the given document; a missing id affects no rows.
        /// </summary>
        public async Task UpdateUniqueGuidAsync(int documentId, Guid uniqueGuid, CancellationToken cancellationToken)
        {
            Log.Trace("{DocumentId}, {UniqueGuid}", documentId, uniqueGuid);
            var sql = @"
                UPDATE tDocument SET UniqueGUID = @uniqueGuid WHERE iDocumentId = @documentId";
            using var scope = this.dbContext.GetScope();
            // As in UpdateArticleIdBulkAsync, the command is awaited, so the scope is disposed
            // only when it completes.
            await scope.Connection.ExecuteAsync(
                    new CommandDefinition(sql, new { uniqueGuid, documentId }, scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
