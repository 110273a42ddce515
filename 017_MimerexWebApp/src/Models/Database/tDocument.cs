/*
 * Maps dbo.tDocument, a stored file or link that belongs to an owner referenced through its
 * nullable id columns (act, article, news, signature, approval item, templates, text blocks, AM
 * records, node). The static readers fetch an owner's documents in two steps inside one SQL batch:
 * matching ids go into a session temp table, then a join returns the chosen columns, optionally
 * with binary contents and embedded images. Most calls use the ambient ConnectionScope and its
 * transaction, while the tenant variants open their own SqlConnection. HaveAccess finds the first
 * owner column that is set and applies that owner's read rule.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.tDocument")]
    public class tDocument
    {
                
		public virtual int? AMDocumentId { get; set; } 
        
		public virtual int? AMNoticeId { get; set; } 
        
		public virtual DateTime? Created { get; set; } 
        
		public virtual int? CreatedByPersonId { get; set; }

		public virtual int? EmailSignatureId { get; set; }

		/// <summary>
		/// True for images placed inside rich text; most readers leave these rows out unless their
		/// flag asks for them.
		/// </summary>
		public virtual bool EmbededImage { get; set; }
                
		public virtual int? HdTicketApprovalItemId { get; set; } 
        
        [Key]
		public virtual int iDocumentId { get; set; } 
        
		public virtual int? liDocumentActId { get; set; } 

		public virtual int? liDocumentArticleId { get; set; } 

		public virtual int? NewsId { get; set; } 
        
		public virtual int? NewTicketFormTextBlockId { get; set; } 
        
		public virtual int? NodeId { get; set; } 
        
		public virtual string OcrLastError { get; set; } 
        
		public virtual string OcrText { get; set; } 
        
		/// <summary>
		/// Binary contents. The readers load it only when withContent is true, while Get loads the
		/// whole row.
		/// </summary>
		public virtual byte[] oDocument { get; set; } 
        
		public virtual int? PrintReportTemplateId { get; set; } 
        
		public virtual int? RelatedTicketRuleId { get; set; } 
        
		public virtual string sDocument { get; set; } 
        
		public virtual string sDocumentContentType { get; set; } 
        
		public virtual int? SolverInstructionsTicketStateId { get; set; } 
        
		public virtual int? TicketStatusTransitionFormTextBlockId { get; set; } 
        
		public virtual int? TicketTemplateId { get; set; } 
        
		/// <summary>
		/// [Computed] keeps Dapper.Contrib's insert and update from writing this column.
		/// </summary>
		[Computed]
        public virtual Guid UniqueGUID { get; set; }
        
		public virtual string Url { get; set; } 
        
        /// <summary>
        /// Public fields, not properties: Dapper.Contrib builds inserts and updates from
        /// properties, so these are never written, while Dapper's query mapping can fill
        /// attachmentSize from the alias in the SELECT lists. All constructors except the IFormFile
        /// one set attachmentSize to -1, and a row read without that alias keeps the -1.
        /// </summary>
        public long attachmentSize;
        public int documentDuplicityId;
        public byte[] documentHash;

        /// <summary>
        /// Takes only the upload's name and content type. The contents are not read here, and
        /// attachmentSize stays 0, unlike with the other constructors.
        /// </summary>
        public tDocument(IFormFile file) 
        {
            sDocument = file.FileName;
            sDocumentContentType = file.ContentType;
        }

		/// <summary>
		/// Builds an act attachment with its contents in memory; liDocumentArticleId is cleared so
		/// that the act is the only owner set here.
		/// </summary>
		public tDocument(int actId, string name, string contentType, byte[] contents)
		{
			liDocumentActId = actId;
			liDocumentArticleId = null;
			oDocument = contents;
            sDocument = name;
            sDocumentContentType = contentType;
            attachmentSize = -1;
        }

        /// <summary>
        /// Same as the previous constructor, plus documentDuplicityId and documentHash, which live
        /// only in memory because fields are never written by Dapper.Contrib.
        /// </summary>
        public tDocument(int actId, string name, string contentType, byte[] contents, int documentId, byte[] hash)
        {
            liDocumentActId = actId;
            liDocumentArticleId = null;
            oDocument = contents;
            sDocument = name;
            sDocumentContentType = contentType;
            attachmentSize = -1;
            documentDuplicityId = documentId;
            documentHash = hash;
        }

        /// <summary>
        /// Dapper picks this parameterless constructor when materializing query rows, which is how
        /// the -1 default reaches read results.
        /// </summary>
        public tDocument() {
            attachmentSize = -1;
        }

        /// <summary>
        /// Returns the documents of one act. withContent adds oDocument to the result, and
        /// withEmbeded false filters out rows with EmbededImage set. Only the listed columns are
        /// filled; all others keep their defaults.
        /// </summary>
        public static IEnumerable<tDocument> GetByAct(int actId, bool withContent, bool withEmbeded)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The flag fragments are constants spliced into the text, while actId travels as a
                // parameter. The trailing space in the filter fragment separates it from the
                // SELECT that follows on the same line. The object_id check drops a #gba left on
                // the session by an earlier batch before the table is created again. The final
                // true asks Dapper to buffer, so rows are read into a list before the scope is
                // disposed on return.
                return scope.Connection.Query<tDocument>($@"                
                if object_id('tempdb..#gba') is not null
	                    drop table #gba 

                create table #gba (iDocumentId int primary key)
                insert #gba (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE liDocumentActId = @actId {(withEmbeded ? "" : "and EmbededImage=0 ")}SELECT 
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    {(withContent ? "T.oDocument," : "")}
                    liDocumentActId,
                    CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                    T.liDocumentArticleId,
                    T.Url,
                    T.AMDocumentId,
                    T.AMNoticeId,
                    T.TicketTemplateId
                FROM tDocument T
                JOIN #gba ON T.iDocumentId = #gba.iDocumentId
            ", new { actId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Returns documents attached to an email signature, using the same two-step query and
        /// flags as GetByAct.
        /// </summary>
        public static IEnumerable<tDocument> GetBySignature(int emailSignatureId, bool withContent, bool withEmbeded)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>($@"
                if object_id('tempdb..#gbs') is not null
	                    drop table #gbs
            
                create table #gbs (iDocumentId int primary key)
                insert #gbs (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE EmailSignatureId = @emailSignatureId {(withEmbeded ? "" : "and EmbededImage=0 ")}SELECT
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    {(withContent ? "T.oDocument," : "")}
                    T.liDocumentActId,
                    CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                    T.liDocumentArticleId,
                    T.Url,
                    T.AMDocumentId,
                    T.AMNoticeId,
                    T.TicketTemplateId
                FROM tDocument T
                JOIN #gbs ON T.iDocumentId = #gbs.iDocumentId 
            ", new { emailSignatureId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Returns documents of a ticket approval item; withEmebeded behaves like withEmbeded in
        /// GetByAct.
        /// </summary>
        public static IEnumerable<tDocument> GetByApprovalItemId(int approvalItemId, bool withContent, bool withEmebeded)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>($@"
                if object_id('tempdb..#gbai') is not null
	                drop table #gbai
            
                create table #gbai (iDocumentId int primary key)
                insert #gbai (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE HdTicketApprovalItemId = @approvalItemId {(withEmebeded ? "" : "and EmbededImage=0 ")}SELECT 
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    {(withContent ? "T.oDocument," : "")}
                    T.liDocumentActId,
                    CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                    T.liDocumentArticleId,
                    T.Url,
                    T.AMDocumentId,
                    T.AMNoticeId,
                    T.TicketTemplateId
                FROM tDocument T
                JOIN #gbai ON T.iDocumentId = #gbai.iDocumentId
            ", new { approvalItemId }, scope.Transaction, true);
            }
        }

		/// <summary>
		/// Here the flag has the opposite sense: notPicturesInText true excludes embedded images
		/// and false keeps them. attachmentSize is not selected, so results keep the -1 default.
		/// </summary>
		public static IEnumerable<tDocument> GetByArticle(int articleId, bool withContent, bool notPicturesInText)
		{
			using (var scope = ConnectionScope.Get())
			{
                var sql = $@"
                if object_id('tempdb..#gbart') is not null
	                drop table #gbart
                
                create table #gbart (iDocumentId int primary key)
                insert #gbart (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE liDocumentArticleId = @articleId {(notPicturesInText ? "and EmbededImage=0 " : "")}SELECT    
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    {(withContent ? "T.oDocument," : "")}
                    T.liDocumentActId,
                    T.liDocumentArticleId,
                    T.Url,
                    T.AMDocumentId,
                    T.AMNoticeId,
                    T.TicketTemplateId
                FROM tDocument T 
                JOIN #gbart ON T.iDocumentId = #gbart.iDocumentId";
				return scope.Connection.Query<tDocument>(sql, new { articleId }, scope.Transaction, true);
			}
		}

		/// <summary>
		/// A providerId above zero reads that tenant's database; the default -1, or any value up to
		/// zero, uses the current scope.
		/// </summary>
		public static IEnumerable<tDocument> GetBySingleNews(int singleNewsId, bool withContent, bool withEmebeded, int providerId = -1)
		{
            var sql = $@"                
            if object_id('tempdb..#gbsn') is not null
	            drop table #gbsn
            
            create table #gbsn (iDocumentId int primary key)
            insert #gbsn (iDocumentId)
            SELECT iDocumentId
            FROM tDocument
            WHERE NewsId = @singleNewsId {(withEmebeded ? "" : "and EmbededImage=0 ")}SELECT 
                T.iDocumentId,
                T.sDocument,
                T.sDocumentContentType,
                {(withContent ? "T.oDocument," : "")}
                T.liDocumentActId,
                T.liDocumentArticleId,
                CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                T.Url,
                T.AMDocumentId,
                T.AMNoticeId,
                T.TicketTemplateId
            FROM tDocument T
            JOIN #gbsn ON T.iDocumentId = #gbsn.iDocumentId";
			if (providerId > 0)
			{
				// Opens a dedicated connection from the tenant's connection string and runs the
				// query without a transaction. The connection closes after the buffered result has
				// been read.
				using (var connection = new SqlConnection(Global.Connection.Multitenant.GetConnectionStringForTenantId(providerId, true)))
				{
					connection.Open();
					return connection.Query<tDocument>(sql, new { singleNewsId }, null, true);
				}
			}
			else
			{
				using (var scope = ConnectionScope.Get())
				{
					return scope.Connection.Query<tDocument>(sql, new { singleNewsId }, scope.Transaction, true);
				}
			}
		}

		/// <summary>
		/// Never returns contents. Embedded images are left out unless withEmebeded is true.
		/// </summary>
		public static IEnumerable<tDocument> GetByTicketTemplate(int ticketTemplateId, bool withEmebeded = false)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>($@"
                if object_id('tempdb..#gbtt') is not null
	                drop table #gbtt

                create table #gbtt (iDocumentId int primary key)
                insert #gbtt (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE TicketTemplateId=@ticketTemplateId {(withEmebeded ? "" : "and EmbededImage=0 ")}SELECT     
	                T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    T.liDocumentActId,
                    CAST(DATALENGTH([oDocument]) AS INT) AS attachmentSize,
                    T.liDocumentArticleId,
                    T.[Url],
                    T.AMDocumentId,
                    T.AMNoticeId,
                    T.TicketTemplateId
                FROM tDocument T
                JOIN #gbtt ON #gbtt.iDocumentId = T.iDocumentId", new { ticketTemplateId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Returns documents of a print report template, always without contents and without an
        /// embedded-image filter. PrintReportTemplateId is selected so that each result carries its
        /// owner.
        /// </summary>
        public static IEnumerable<tDocument> GetByTicketPrintReportTemplate(int printReportTemplateId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>(@"
                if object_id('tempdb..#gbtprt') is not null
	                drop table #gbtprt

                create table #gbtprt (iDocumentId int primary key)
                insert #gbtprt (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE PrintReportTemplateId=@printReportTemplateId
                    
                SELECT 
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                    T.PrintReportTemplateId
                FROM tDocument T
                JOIN #gbtprt ON T.iDocumentId = #gbtprt.iDocumentId", new { printReportTemplateId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Same shape as GetByTicketPrintReportTemplate, keyed by SolverInstructionsTicketStateId.
        /// </summary>
        public static IEnumerable<tDocument> GetBySolverInstruction(int stateId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>(@"
                if object_id('tempdb..#gbsi') is not null
	                drop table #gbsi

                create table #gbsi (iDocumentId int primary key)
                insert #gbsi (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE SolverInstructionsTicketStateId = @stateId

                SELECT 
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                    T.SolverInstructionsTicketStateId
                FROM tDocument T
                JOIN #gbsi ON T.iDocumentId = #gbsi.iDocumentId", new { stateId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Same shape as GetByTicketPrintReportTemplate, keyed by NewTicketFormTextBlockId.
        /// </summary>
        public static IEnumerable<tDocument> GetByNewTicketFormTextBlockId(int textBlockId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>(@"
                if object_id('tempdb..#gbtb') is not null
	                drop table #gbsi

                create table #gbtb (iDocumentId int primary key)
                insert #gbtb (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE NewTicketFormTextBlockId = @textBlockId

                SELECT 
                    T.iDocumentId,
                    T.sDocument,
                    T.sDocumentContentType,
                    CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                    T.NewTicketFormTextBlockId
                FROM tDocument T
                JOIN #gbtb ON T.iDocumentId = #gbtb.iDocumentId", new { textBlockId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Same shape as GetByTicketPrintReportTemplate, keyed by
        /// TicketStatusTransitionFormTextBlockId.
        /// </summary>
        public static IEnumerable<tDocument> GetByTicketStatusTransitionFormTextBlockId(int textBlockId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tDocument>(@"
            if object_id('tempdb..#gbtstb') is not null
                drop table #gbtstb

            create table #gbtstb (iDocumentId int primary key)
            insert #gbtstb (iDocumentId)
            SELECT iDocumentId
            FROM tDocument
            WHERE TicketStatusTransitionFormTextBlockId = @textBlockId

            SELECT 
                T.iDocumentId,
                T.sDocument,
                T.sDocumentContentType,
                CAST(DATALENGTH(T.oDocument) AS INT) AS attachmentSize,
                T.TicketStatusTransitionFormTextBlockId
            FROM tDocument T
            JOIN #gbtstb ON T.iDocumentId = #gbtstb.iDocumentId", new { textBlockId }, scope.Transaction, true);
            }
        }

        /// <summary>
        /// Return URL for document
        /// </summary>
        /// <returns>URL</returns>
        public string GetAbsoluteURL()
        {
            // A null or empty Url is returned unchanged.
            if (string.IsNullOrEmpty(this.Url))
            {
                return this.Url;
            }
            // Any text containing "://" counts as already absolute, whatever its scheme.
            if (this.Url.Contains(Uri.SchemeDelimiter))
            {
                return this.Url;
            }
            else
            {
                return Uri.UriSchemeHttp + Uri.SchemeDelimiter + this.Url;
            }

        }

		/// <summary>
		/// Loads the full row, contents included, by its key through Dapper.Contrib, which returns
		/// null when no row matches.
		/// </summary>
		public static tDocument Get(int id)
		{
			using (var scope = ConnectionScope.Get())
			{
				return scope.Connection.Get<tDocument>(id, scope.Transaction);
			}
		}

		/// <summary>
		/// Same lookup as Get, but against the given tenant's database on a new connection, outside
		/// any ambient transaction.
		/// </summary>
		public static tDocument GetFromTenant(int id, int tenantId)
		{
			using (var connection = new SqlConnection(Global.Connection.Multitenant.GetConnectionStringForTenantId(tenantId, true)))
			{
				connection.Open();
				return connection.Get<tDocument>(id);
			}
		}

		public bool Remove()
		{
            return Remove(this);
		}

		/// <summary>
		/// Deletes by iDocumentId. The result is true when a row was removed and false when none
		/// matched.
		/// </summary>
		public static bool Remove(tDocument doc)
		{
			using (var scope = ConnectionScope.Get())
			{
                return scope.Connection.Delete(doc, scope.Transaction);
            }
		}

        /// <summary>
        /// Checks access for the signed-in person.
        /// </summary>
        public bool HaveAccess()
        {
            return HaveAccess(PersonPrincipal.CurrentPersonId);
        }

        public bool HaveAccess(int personId)
        {
            // The checks run in a fixed order and the first owner column that is set decides. A
            // document with both an act id and an article id is therefore judged by the act alone.
            if (liDocumentActId.HasValue)
            {
                return API.SD.Act.CanRead(liDocumentActId.Value, personId);
            }
			else if (liDocumentArticleId.HasValue)
			{
				return PersonPrincipal.CurrentPerson.CanReadKnowledge(liDocumentArticleId.Value);
			}
            else if (NewsId.HasValue)
            {
                return NewsSingleModel.HaveNewsAccess(NewsId.Value);
            }
            else if (EmailSignatureId.HasValue)
            {
                // signature document visible always,
                // signature is only used in the context of act, and the act visibility control is sufficient
                return true;
            }
            else if (TicketTemplateId.HasValue)
            {
                // document in ticket template module visible all
                return true;
            }
            else if (HdTicketApprovalItemId.HasValue)
            {
                return ActDetailModel.CanReadAct(HdTicketApprovalItemId.Value, ActDetailModel.ActType.ApprovalItem, personId);
            }
            else if (SolverInstructionsTicketStateId.HasValue)
            {
                // no right control for document because he not must have right for ticket state
                return true;
            }
            else if (NewTicketFormTextBlockId.HasValue)
            {
                // no right control for document because he not must have right for text block
                return true;
            }
            else if (TicketStatusTransitionFormTextBlockId.HasValue)
            {
                // no right control for document because he not must have right for text block
                return true;
            }
            else if (RelatedTicketRuleId.HasValue)
            {
                // no right control for document because he not must have right for related rule
                return true;
            }
			else if (AMDocumentId.HasValue)
			{
                return wDocument.HaveAmDocumentsAccess(AMDocumentId.Value);
			}
			else if (AMNoticeId.HasValue)
			{
                // Resolves the notice to its object. A non-positive object id leaves this branch,
                // and the method then ends with false.
                INoticeService noticeService = new NoticeService();
                var objectId = noticeService.GetNoticeObjectId(AMNoticeId.Value);
                if(objectId > 0)
				{
                    ICurrentPersonService currentPersonService = DIContainerAccessor.Get<ICurrentPersonService>();
                    return currentPersonService.HaveNodeReadRight(objectId);
				}
			}
			else if (PrintReportTemplateId.HasValue)
			{
				// document in attachment module visible by admin, by AM Manager or by AM persons
				return PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.Administrator) ||
					PersonPrincipal.CurrentPerson.HaveAnyAMRole();
			}
			else if (NodeId.HasValue)
            {
                return API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, this.NodeId.Value, API.AM.Model.ObjectRight.Right.Read);
            }
            else if(iDocumentId == DbProperty.WebApp_HomePage_BackgroundImageDocumentId)
            {
                return true;
            }
            else if(iDocumentId == DbProperty.WebApp_CompanyLogo_BackgroundImageDocumentId)
            {
                return true;
            }
            // Any other document, including one with no owner set, is denied.
            return false;
        }
    }
}
