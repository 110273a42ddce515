/*
 * Reads documents from tDocument. GetAttachmentLinksForActs returns id and name links for many
 * acts in one query, and GetById loads one document's content as Base64.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.SD
{
    public class AttachmentRepository : BaseRepository, IAttachmentRepository
    {
        public AttachmentRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Puts the acts' approval item ids and act ids into two temp tables and unions the
        /// documents joined by either. Each row fills one of ApprovalItemId and ActId and leaves
        /// the other null, and acts with neither id add nothing.
        /// </summary>
        public async Task<IEnumerable<AttachmentLink>> GetAttachmentLinksForActs(IEnumerable<Act> acts)
        {
            using (var scope = dbContext.GetScope())
            {
                var approvalItemIds = acts.Where(a => a.ApprovalItemId.HasValue).Select(a => a.ApprovalItemId.Value);
                var actIds = acts.Where(a => a.Id.HasValue).Select(a => a.Id.Value);

                var query = @$"
                        {SqlQueryHelper.CreateAndFillTempTable("approvals", approvalItemIds)}
                        {SqlQueryHelper.CreateAndFillTempTable("acts", actIds)}

                        select iDocumentId as Id, sDocument as Name, app.id as ApprovalItemId, null as ActId from tDocument d
                        join #approvals app on app.id = d.HdTicketApprovalItemId

                        union all

                        select iDocumentId as Id, sDocument as Name, null as ApprovalItemId, a.id as ActId from tDocument d
                        join #acts a on a.id = d.liDocumentActId

                    ";

                var attachments = await scope.Connection.QueryAsync<AttachmentLink>(query, 
                    transaction: scope.Transaction);

                return attachments;
            }
        }

        /// <summary>
        /// Returns null when no document has the id. Otherwise it returns the row's bytes as
        /// Base64, so bytes 0x01 0x02 0x03 become AQID. A NULL oDocument makes
        /// Convert.ToBase64String throw ArgumentNullException.
        /// </summary>
        public async Task<Attachment> GetById(int id)
        {
            using (var scope = dbContext.GetScope())
            {
                var attachments = await scope.Connection.QueryAsync<tDocument>(
                    "select top 1 iDocumentId, oDocument, sDocumentContentType, sDocument from tDocument where iDocumentId = @id"
                , new { id }, scope.Transaction);
                if (attachments.Any())
                    return attachments
                        .Select(a => new Attachment
                        {
                            ContentBytes = Convert.ToBase64String(a.oDocument),
                            DocumentId = a.iDocumentId,
                            Name = a.sDocument,
                            ContentType = a.sDocumentContentType,
                        })
                        .First();

                return null;
            }
        }
    }
}
