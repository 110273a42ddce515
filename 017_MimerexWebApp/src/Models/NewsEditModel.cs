/*
 * Loads one news item with its attachments for editing and writes the edited form back to the
 * database. The constructor that takes an id fills SingleNews and AttachmentList through load and
 * copies stored values into form fields. After binding, Execute works inside one transaction: it
 * cleans and stores the HTML and its inline images, updates the row, rebuilds the section links,
 * clears read marks, deletes and saves attachments, writes an audit record and commits.
 * Translations are dropped and the assistant is notified only after that scope closes. IsEditable
 * separately decides from the section links whether a person may edit a given news item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.Contrib.Extensions.SqlMapperExtensions;
using Newtonsoft.Json;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.API.Utils;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Models
{
    public class NewsEditModel
    {
        public News SingleNews { get; set; }

        public IEnumerable<tDocument> AttachmentList { get; set; }

        [Display(Name = nameof(Localization.Attachments), ResourceType = typeof(Localization))]
        public AttachmentsModel Attachments { get; set; }

        [Display(Name = nameof(Localization.Services), ResourceType = typeof(Localization))]
        public int id { get; set; }

        public string AttachedToServices { get; set; }

        /// <summary>
        /// Comma separated section ids picked on the form; Execute splits it, and every non-empty
        /// piece must parse as an int.
        /// </summary>
        public string AttachedToServicesIds { get; set; }

        public bool forAllSections { get; set; }

        [Display(Name = nameof(Localization.PublishToRequesters), ResourceType = typeof(Localization))]
        public bool ShowToRequesters { get; set; }

        [Display(Name = nameof(Localization.ShowEndDate), ResourceType = typeof(Localization))]
        public CustomDateTimeModel EndShowDate { get; set; }

        [Display(Name = nameof(Localization.OrderNews), ResourceType = typeof(Localization))]
        public int Order { get { return SingleNews.Order; } set { SingleNews.Order = value; } }

        [Display(Name = nameof(Localization.Important), ResourceType = typeof(Localization))]
        public bool Important { get { return SingleNews.Important; } set { SingleNews.Important = value; } }

        [Display(Name = nameof(Localization.PublishToTenants), ResourceType = typeof(Localization))]
        public bool PublishToTenants { get { return SingleNews.PublishToTenants; } set { SingleNews.PublishToTenants = value; } }

        public string HtmlText { get; set; }

        /// <summary>
        /// Groups inline images uploaded in this editing session; Execute passes it to the image
        /// save and send calls to find them.
        /// </summary>
        public Guid UniqueUploadId { get; set; }

        public bool Popup { get; set; }

        /// <summary>
        /// Attachment ids to remove, parsed by DeleteAttachments only when not null or empty.
        /// </summary>
        public string AttachmentsToDelete { get; set; }

        public NewsEditModel()
        {
            Popup = false;
        }

        /// <summary>
        /// load has to run first, because every later step reads SingleNews.
        /// </summary>
        public NewsEditModel(int newsId)
        {
            this.id = newsId;
            load();
            EndShowDate = new CustomDateTimeModel();
            EndShowDate.Value = SingleNews.ShowEndDate;

            HtmlText = AttachmentHelper.InsertIntextImageToHtml(SingleNews.HtmlText, -1);

            UniqueUploadId = System.Guid.NewGuid();

            ShowToRequesters = SingleNews.ShowToRequesters;

            Popup = false;
        }

        /// <summary>
        /// Reads the news row by id and its documents inside one connection scope, then starts an
        /// empty attachments model for new uploads.
        /// </summary>
        public void load()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                SingleNews = scope.Connection.Get<News>(id, scope.Transaction);
                AttachmentList = tDocument.GetBySingleNews(id, false, false);
            }
            Attachments = new AttachmentsModel();
        }

        public void Execute()
        {
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                // Splits the comma separated service ids chosen on the form; an empty or null
                // value gives no ids, and each piece must parse as an int further down.
                string[] services = (AttachedToServicesIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // Everything from here to CommitTransaction is stored together, including the
                // audit record.
                scopeInfo.BeginTransaction();

                SingleNews.ShowEndDate = EndShowDate.Value;

                SingleNews.ShowToRequesters = ShowToRequesters;

                // Scripts are removed before the HTML is saved, so neither the stored HtmlText nor
                // the plain Text made from it keeps them.
                HtmlText = HtmlText.StripJavaScript();

                // The stored HTML is the result of saving the session's inline images, and the
                // plain text is then made from that stored HTML, so the two stay in step.
                SingleNews.HtmlText = tAct.SaveImagesFromStore(HtmlText, UniqueUploadId, "NewsId", SingleNews.id, tAct.HtmlObjectType.News, SingleNews, AttachmentList);
                SingleNews.Text = tAct.GetPlaintextWithImages(SingleNews.HtmlText, UniqueUploadId);
                SingleNews.LocaleId = null;

                scopeInfo.Connection.Update(SingleNews, scopeInfo.Transaction);

                // Section links are deleted and written again below instead of being compared with
                // the old set.
                scopeInfo.Connection.Execute("delete from NewsHdSection where NewsId = @newsId", new { newsId = SingleNews.id }, scopeInfo.Transaction);
                // Deleting every read mark makes the edited news count as unread again for all
                // readers.
                scopeInfo.Connection.Execute("delete from NewsRead where NewsId = @newsId", new { newsId = SingleNews.id }, scopeInfo.Transaction);

                tAct.SendHtmlInTextImagesForNewAct(HtmlText, UniqueUploadId);

                // Counts the live, not removed, sections the current person reaches through SLA
                // access, solver, operator or manager roles, used below to tell whether every
                // section was picked.
                int dbCountServices = scopeInfo.Connection.Query<int>(transaction: scopeInfo.Transaction, sql: @"select count(ST.iHdSectionId)
                from
                (select liSlaAccessHdSectionId iHdSectionId, liSlaAccessPersonId iPersonId from vSlaAccess
                union
                select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
                union
                select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
                union
                select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager) ST
                left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
                where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId",

                param: new { personId = PersonPrincipal.CurrentPersonId }).FirstOrDefault();

                // When the person picked as many sections as they can reach, one link without a
                // section id is stored; IsEditable treats a link whose HdSectionId is null as open
                // to anyone. Example: reachable sections 3 and form value "4,7,9" gives one such
                // row, while "4,7" gives two rows with ids 4 and 7.
                if (services.Length > 0 && services.Count() == dbCountServices)
                {
                    NewsHdSection item = new NewsHdSection();
                    item.NewsId = SingleNews.id;

                    scopeInfo.Connection.Insert(item, scopeInfo.Transaction);
                }
                else
                {
                    // With no ids picked this loop adds nothing, so the news keeps no section link
                    // at all.
                    foreach (string serviceId in services)
                    {
                        NewsHdSection item = new NewsHdSection();
                        item.NewsId = SingleNews.id;
                        item.HdSectionId = int.Parse(serviceId);

                        scopeInfo.Connection.Insert(item, scopeInfo.Transaction);
                    }
                }

                if(!string.IsNullOrEmpty(AttachmentsToDelete))
                {
                    DeleteAttachments(AttachmentsToDelete);
                }

                // Attachments are deleted before new ones are saved, so a removal never touches a
                // file uploaded in this same request.
                SaveAttachmentsFromStore();
                API.Common.AuditLog.LogAuditRecord(API.Common.AuditLog.MessageType.NewsEdit, new[] { new KeyValuePair<string, string>("News Id", id.ToString()) });
                scopeInfo.CommitTransaction();
            }

            // Runs after the transaction has committed, so stored translations are dropped only
            // once the edit is saved.
            API.SD.News.DeleteAllTranslations(id);
            API.AI.Assistant.OnNewsChanged(id);

        }

        /// <summary>
        /// Removes only documents that belong to this news id, so ids from other news in the list
        /// are left alone.
        /// </summary>
        private void DeleteAttachments(string attach)
        {
            List<int> attachments = attach.ToIntList();

            // Stops before the query when the text yields no ids.
            if (attachments.Count() == 0)
                return;

            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                scopeInfo.Connection.Execute(transaction: scopeInfo.Transaction, sql: "DELETE FROM tDocument WHERE NewsId = @newsId AND iDocumentId IN @attachments",
                    param: new { newsId = id, attachments = attachments });
            }
        }

        /// <summary>
        /// Moves each file held in the temporary store under Attachments.UniqueUploadId into saved
        /// attachments of this news; that key differs from the model's own UniqueUploadId used for
        /// inline images.
        /// </summary>
        private void SaveAttachmentsFromStore()
        {
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                var docStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

                Dictionary<Guid, Common.StreamedDocument> documents = docStore.GetFiles(Attachments.UniqueUploadId);
                foreach (Guid key in documents.Keys)
                {
                    documents[key].SaveAttachments(tAct.HtmlObjectType.News, SingleNews.id);
                }
            }
        }

        /// <summary>
        /// Returns true when exactly one link of the news has a null section id, or when at least
        /// one of its sections is a live section the person reaches as solver, operator or manager;
        /// SLA access is not counted here, unlike in Execute.
        /// </summary>
        public static bool IsEditable(int newsId, int personId)
        {
            using (ScopeInfo scopeInfo = ConnectionScope.Get())
            {
                return scopeInfo.Connection.Query<int>(@"select 
case when (select count(*) from NewsHdSection where NewsId = @NewsId and HdSectionId is null) = 1 then 1 
			else case when (Select count(*) from NewsHdSection where NewsId = @NewsId and (HdSectionId in (select ST.iHdSectionId
from
(select
HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
union
select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
union
select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager) ST
left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
where HDS.dHdSectionRemoved is null and ST.iPersonId = @PersonId))) > 0 then 1 else 0 end end",

new { NewsId = newsId, PersonId = personId }, scopeInfo.Transaction).FirstOrDefault() == 1;
            }
        }
    }
}
