/*
 * Maps rows of dbo.wDocument and reads one back by id with Dapper, then uses the loaded document
 * to decide whether the current user may open it. HaveAmDocumentsAccess calls GetById and, for a
 * document that exists, first checks a kind-and-destination rule against PersonPrincipal.Current
 * and then asks DocumentFolderService for folder rights. Access is granted when either rule holds,
 * and an id of 0 or a missing row denies it.
 */
using System.Linq;
using Dapper;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.AM;


namespace Mimerex.WebApp.Models.Database
{
    [Dapper.Contrib.Extensions.Table("dbo.wDocument")]
    public class wDocument
    {
        public virtual System.DateTime CreatedDate { get; set; }
        public virtual int DocumentFolderId { get; set; }
        public virtual System.Nullable<System.DateTime> dteRemoved { get; set; }
        public virtual System.Nullable<int> GiverFlags { get; set; }
        public virtual int id { get; set; }
        public virtual string IdNumber { get; set; }
        public virtual int intDocumentKindId { get; set; }
        public virtual System.Nullable<System.DateTime> IssuedDate { get; set; }
        public virtual System.Nullable<int> liCreatedPersonId { get; set; }
        public virtual System.Nullable<int> lintDestNodeId { get; set; }
        public virtual int lintDocumentKindId { get; set; }
        public virtual System.Nullable<int> lintResellerCompanyId { get; set; }
        public virtual System.Nullable<int> lintSrcNodeId { get; set; }
        public virtual System.Nullable<int> liRemovedPersonId { get; set; }
        public virtual string Name { get; set; }
        public virtual System.Nullable<int> ReceiverFlags { get; set; }
        public virtual string sCreatedPersonName { get; set; }
        public virtual string SignComputer { get; set; }
        public virtual System.Nullable<System.DateTime> SignDate { get; set; }
        public virtual string SignedBy { get; set; }
        public virtual System.Nullable<int> SignPersonId { get; set; }
        public virtual string sRemovedPersonName { get; set; }
        public virtual bool SummaryProtocol { get; set; }
        public virtual int TransferConfirmTypeId { get; set; }
        public virtual string txtDestNodeName { get; set; }
        public virtual string txtDocumentKind { get; set; }
        public virtual string txtIdNumber2 { get; set; }
        public virtual System.Nullable<int> txtLink { get; set; }
        public virtual string txtMemo { get; set; }
        public virtual string txtResellerCompany { get; set; }
        public virtual string txtSrcNodeName { get; set; }

        /// <summary>
        /// Selects its columns by name, so the properties left out of the list (Name, CreatedDate,
        /// GiverFlags, ReceiverFlags and SummaryProtocol) stay at their default values. Returns
        /// null when no row has this id.
        /// </summary>
        public static wDocument GetById(int documentId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<wDocument>(@"
                select
                [id]
                ,[IdNumber]
                ,[lintDocumentKindId]
                ,[txtIdNumber2]
                ,[txtMemo]
                ,[IssuedDate]
                ,[lintResellerCompanyId]
                ,[lintSrcNodeId]
                ,[lintDestNodeId]
                ,[txtResellerCompany]
                ,[liCreatedPersonId]
                ,[sCreatedPersonName]
                ,[dteRemoved]
                ,[liRemovedPersonId]
                ,[sRemovedPersonName]
                ,[TransferConfirmTypeId]
                ,[SignDate]
                ,[SignPersonId]
                ,[SignedBy]
                ,[SignComputer]
                ,[intDocumentKindId]
                ,[txtDocumentKind]
                ,[txtSrcNodeName]
                ,[txtDestNodeName]
                ,[txtLink]
                ,[DocumentFolderId]
                from wDocument
                where id = @documentId",
                new { documentId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// True when the document is of kind 2 and its destination node is the current user's node,
        /// or when the current person has a right on the document's folder.
        /// </summary>
        public static bool HaveAmDocumentsAccess(int AmDocumentId)
        {
            // An id of 0 is rejected before any query runs.
            if (AmDocumentId == 0)
            {
                return false;
            }
            var document = GetById(AmDocumentId);
            if (document != null)
            {
                // A new service instance is created on each call.
                IDocumentFolderService oDocumentFolderService = new DocumentFolderService();
                // Because || short-circuits, the folder-rights service is asked only when the
                // kind-2 destination check fails.
                if ((document.lintDocumentKindId == 2 && (document.lintDestNodeId == PersonPrincipal.Current.UserNodeId)) ||
                    oDocumentFolderService.UserHasRight(document.DocumentFolderId, PersonPrincipal.CurrentPersonId))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
