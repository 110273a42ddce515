/*
 * Maps dbo.tblDocument rows and adds a Sign operation. The injected print service signs the
 * document's PDF first. Only when it reports success is the row stamped with the current person,
 * the UTC time and the computer name. The update runs in the ambient ConnectionScope and joins
 * that scope's transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.tblDocument")]
    public class Document
    {
        /// <summary>
        /// Used only by Sign; it is set by the constructor, so instances that Dapper materializes
        /// through another path would not have it.
        /// </summary>
        readonly IObjectPrintService objectPrintService;
        public Document(IObjectPrintService objectPrintService)
        {
            this.objectPrintService = objectPrintService;
        }

        /// <summary>
        /// The update touches only a row whose SignDate is still null, and it clears HtmlText in
        /// the same statement. A second Sign on the same docId still calls SignPdf, but its where
        /// clause then matches no row and nothing changes. If SignPdf returns false, no database
        /// work happens at all.
        /// </summary>
        public void Sign(int docId, string compName)
        {
            if (objectPrintService.SignPdf(docId))
                using (var scope = ConnectionScope.Get())
                    scope.Connection.Execute(@"update tblDocument set SignPersonId = @personId, HtmlText = NULL, SignDate = GETUTCDATE(), SignComputer = @compName where id = @id and SignDate is null",
                        new { id = docId, personId = PersonPrincipal.CurrentPerson.iPersonId, compName }, scope.Transaction);
        }

        public virtual DateTime CreatedDate { get; set; }
        public virtual int DocumentFolderId { get; set; }
        public virtual DateTime? dteRemoved { get; set; }
        public virtual int? GiverFlags { get; set; }
        public virtual string HtmlText { get; set; }
        /// <summary>
        /// Database-generated key; Sign matches the row against the docId argument, not against
        /// this property.
        /// </summary>
        [Key]
        public virtual int id { get; set; }
        public virtual string IdNumber { get; set; }
        public virtual DateTime? IssuedDate { get; set; }
        public virtual int? liCreatedPersonId { get; set; }
        public virtual int? lintDestNodeId { get; set; }
        public virtual int lintDocumentKindId { get; set; }
        public virtual int? lintResellerCompanyId { get; set; }
        public virtual int? lintSrcNodeId { get; set; }
        public virtual int? liRemovedPersonId { get; set; }
        public virtual string Name { get; set; }
        public virtual int? ReceiverFlags { get; set; }
        public virtual string SignComputer { get; set; }
        public virtual DateTime? SignDate { get; set; }
        public virtual string SignedBy { get; set; }
        public virtual int? SignPersonId { get; set; }
        public virtual bool SummaryProtocol { get; set; }
        public virtual int TransferConfirmTypeId { get; set; }
        public virtual string txtIdNumber2 { get; set; }
        public virtual string txtMemo { get; set; }
    }
}
