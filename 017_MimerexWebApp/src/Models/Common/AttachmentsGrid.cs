/*
 * Builds a grid of the files attached to one entity by merging three kinds of source into one
 * result set, then shapes each row's cells for display. Each constructor declares the columns and
 * loads saved state; the two that receive an entity id set EntityId first. The nested response
 * class binds EntityId as the @objectId parameter of a three-branch union query. At render time
 * CustomViewParameters reads each row's raw data columns (SourceId, LinkUrl, ElementId,
 * DocumentTypeId) to build links, localized source labels and type icons. EntityId is echoed into
 * the initial select response under the key the dictionary constructor reads.
 */
using System;
using System.Collections.Generic;
using Mimerex.Global;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Microsoft.IdentityModel.Tokens;
using System.Data;
using System.Text.RegularExpressions;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Models.Grid.Filter;
using static Mimerex.WebApp.Models.Grid.Sort;

namespace Mimerex.WebApp.Models.Common
{
    public class AttachmentsGrid : WebGrid
    {
        /// <summary>
        /// Column names double as the SQL column aliases in the query and as the rowData keys
        /// CustomViewParameters looks up, so renaming one means changing both.
        /// </summary>
        public enum ColumnIds
        {
            Name,
            Date,
            Source,
            SourceName,
            DocumentType,
            cCheckBoxSelect
        }

        /// <summary>
        /// The query writes each member's numeric value into SourceId and CustomViewParameters
        /// casts it back, so member order fixes the numbers (Document 0, Note 1, Attachment 2,
        /// AssetLabel 3).
        /// </summary>
        public enum AttachmentsSource
        {
            Document,
            Note,
            Attachment,
            AssetLabel
        }

        public const string PROFILE_NAME = "AM\\ObjectAttachmentsGrid";

        public int EntityId { get; set; }

        public AttachmentsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            ProfileType = GridProfileType.AM;
            DeclareColumns();
            LoadState();
        }

        public AttachmentsGrid(int entityId) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            EntityId = entityId;
            ProfileType = GridProfileType.AM;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// A missing "EntityId" key leaves EntityId at 0, and int.Parse throws on a non-numeric
        /// value.
        /// </summary>
        public AttachmentsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            if (additionalData.ContainsKey("EntityId"))
                EntityId = int.Parse(additionalData["EntityId"]);
            ProfileType = GridProfileType.AM;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Returning true skips loading rows on the first select; the response then carries only
        /// EntityId (see OnInitialSelect).
        /// </summary>
        public override bool EmptyInitialSelect()
        {
            return true; // do not load data on initial select
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Asset_ObjectAttachmentsGrid_StateString;
        }

        /// <summary>
        /// Stored under the same "EntityId" key that the dictionary constructor reads.
        /// </summary>
        public override void OnInitialSelect(Grid.Callbacks.SelectCallbackResponse response)
        {
            response.AdditionalParameters["EntityId"] = EntityId.ToString();
        }

        public override Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Grid.Callbacks.CallbackModel model)
        {
            if (model == null)
                return new AttachmentsSelectResponse(this);

            return new AttachmentsSelectResponse(model, this);
        }

        /// <summary>
        /// Returns view data for one cell; columns and source kinds without a branch here fall
        /// through to the base implementation.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "Name")
            {
                // Files ending in these suffixes, or rows with an external LinkUrl, open in a new
                // tab instead of being forced to download.
                var docDownloadOpensNewTabTypes = new string[] { ".jpg", ".gif", ".png", ".bmp", ".jpeg", ".pdf" };
                var value = (string)rowData["Name"];
                var linkUrl = (string)rowData["LinkUrl"];

                // Matches are replaced with underscores in the file-name segment of the download
                // URL: for document 42 named "Report: Q1/2?.pdf" the path becomes Get/42/Report_
                // Q1_2_.pdf, and because the name ends in .pdf, forceDownload is false.
                var invalidChars = new Regex(@"[;/?:@&=+$,]");
                var openNewTab = value.EndsWithAnyIgnoreCase(docDownloadOpensNewTabTypes) || !string.IsNullOrEmpty(linkUrl);

                // Rows without a DocumentId get no link here and reach the base implementation.
                if (rowData["DocumentId"] != null)
                {
                    // A non-empty LinkUrl is used as is; a Document controller URL is built only
                    // when it is empty.
                    return new Dictionary<string, object>
                    {
                        { "text", value },
                        { "url", string.IsNullOrEmpty(linkUrl) ? UrlHelper.DefaultAction("Get/" + (int)rowData["DocumentId"] + "/" + invalidChars.Replace((string)rowData["Name"], "_"), "Document", new { forceDownload = !openNewTab }) : linkUrl },
                        { "openNewTab", openNewTab },
                        { "hiddenLink", false }
                    };
                }
            }

            if (dbColumn == "Source")
            {
                var name = String.Empty;
                var value = new Dictionary<string, object>();
                
                // A SourceId matching no member leaves the label empty.
                switch ((AttachmentsSource)rowData["SourceId"])
                {
                    case AttachmentsSource.Document:
                        name = Localization.Document;
                        break;
                    case AttachmentsSource.Note:
                        name = Localization.Note;
                        break;
                    case AttachmentsSource.Attachment:
                        name = Localization.Attachment;
                        break;
                    case AttachmentsSource.AssetLabel:
                        name = Localization.AssetLabel;
                        break;
                }
                value.Add("value", name);

                return value;
            }

            if (dbColumn == "SourceName")
            {
                // Only Document rows get a link. The ElementId cast runs only in that case, which
                // matters because the other query branches return ElementId as null, and unboxing
                // null to int would throw.
                var isAmDocument = (AttachmentsSource)rowData["SourceId"] == AttachmentsSource.Document;
                return new Dictionary<string, object>
                {
                    { "text", (string)rowData["SourceName"] },
                    { "url", isAmDocument ? UrlHelper.DefaultAction("Index", "AMDocument", new { id = (int)rowData["ElementId"] }) : "" },
                    { "openNewTab", true },
                    { "showLink", isAmDocument },
                    { "hiddenLink", false }
                };
            }

            // Document rows turn their DocumentTypeId into an icon and a type name, passed as a
            // tuple of icon, null and name.
            if (dbColumn == "DocumentType" && (AttachmentsSource)rowData["SourceId"] == AttachmentsSource.Document)
            {
                Dictionary<string, object> value = new Dictionary<string, object>();
                List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();

                var typeId = (AMDocumentTypes)Convert.ToInt32(rowData["DocumentTypeId"]);
                icons.Add(new Tuple<string, string, string>(AMDocumentDetailInfoModel.GetTypeIcon(typeId), null, AMDocumentDetailInfoModel.GetTypeName(typeId)));

                value.Add("icons", icons);

                return value;
            }

            // AssetLabel rows use the fixed AssetLabel type for icon and name, whatever their
            // DocumentTypeId holds.
            if (dbColumn == "DocumentType" && (AttachmentsSource)rowData["SourceId"] == AttachmentsSource.AssetLabel)
            {
                Dictionary<string, object> value = new Dictionary<string, object>();
                List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();

                var typeId = AMDocumentTypes.AssetLabel;
                icons.Add(new Tuple<string, string, string>(AMDocumentDetailInfoModel.GetTypeIcon(typeId), null, AMDocumentDetailInfoModel.GetTypeName(typeId)));

                value.Add("icons", icons);

                return value;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// The selection checkbox comes first, then the visible columns. The data columns after
        /// them hold the raw values CustomViewParameters reads from rowData, so dropping one breaks
        /// those lookups; DocumentId is the row key.
        /// </summary>
        public override void DeclareColumns()
        {
            AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, flags: EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn<ColumnIds>(Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, CellDefinition.CELL_DEFINITION_LINK, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Date, ColumnIds.Date, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.Source, ColumnIds.Source, SqlDbType.NVarChar, CellDefinition.CELL_DEFINITION_STRING, EGridListHeaderDataFlag.gccfSortable);
            AddDbColumn<ColumnIds>(Localization.SourceName, ColumnIds.SourceName, SqlDbType.NVarChar, CellDefinition.CELL_DEFINITION_LINK, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Localization.DocumentType, ColumnIds.DocumentType, SqlDbType.NVarChar, CellDefinition.CELL_DEFINITION_FABRIC_ICON, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("DocumentId", key: true);
            AddDataColumn("LinkUrl");
            AddDataColumn("ElementId");
            AddDataColumn("SourceId");
            AddDataColumn("DocumentTypeId");
        }


        /// <summary>
        /// Newest first, giving "[Date] DESC".
        /// </summary>
        public override string DefaultSortExpression()
        {
            return $"[{ColumnIds.Date.ToString()}] DESC";
        }

        public class AttachmentsSelectResponse : Grid.Callbacks.SelectCallbackResponse
        {
            public AttachmentsSelectResponse(AttachmentsGrid grid) : base(grid){ }
            public AttachmentsSelectResponse(Grid.Callbacks.CallbackModel model, AttachmentsGrid grid) : base(model, grid) { }

            /// <summary>
            /// The union has three branches: AM documents linked to the entity through NodeDocument
            /// and narrowed by the rights join, files attached to the entity's notes, and files
            /// attached to the entity directly. UNION ALL matches columns by position, so every
            /// branch must keep the same column order. Removed records are excluded in the first
            /// two branches.
            /// </summary>
            protected override void FormatQuery()
            {
                var amDocumentsPermissionHelper = new AMDocumentsPermissionHelper();

                // SourceName for documents is IdNumber and Name joined by a space: IdNumber "D-7"
                // and Name "Manual" give "D-7 Manual", a null IdNumber gives "Manual", and both
                // null give "". Note and plain attachment rows return null for ElementId and both
                // type columns.
                _query = $@"
                select
	                doc.sDocument [{ColumnIds.Name}],
                    doc.iDocumentId DocumentId,
                    doc.Url LinkUrl,
	                amdoc.CreatedDate [{ColumnIds.Date}],
	                'Document' [{ColumnIds.Source}],
	                {(int)AttachmentsSource.Document} SourceId,
                    amdoc.id ElementId,
	                case when amdoc.IdNumber is null then '' else amdoc.IdNumber + ' ' end + isnull(amdoc.Name, '') [{ColumnIds.SourceName}],
	                dict.txtText [{ColumnIds.DocumentType}],
                    amdoc.lintDocumentKindId DocumentTypeId
                from tblDocument amdoc
                join tDocument doc on doc.AMDocumentId = amdoc.id
                join NodeDocument nd on nd.AMDocumentId = amdoc.id
                join tblDict dict on dict.lintDocumentKindId = amdoc.lintDocumentKindId
                {amDocumentsPermissionHelper.RightsJoin(false)}
                where nd.lintNodeId = @objectId 
                    and amdoc.dteRemoved is null
                    and nd.RemovedDate is null

                union all

                select
	                doc.sDocument [{ColumnIds.Name}],
                    doc.iDocumentId DocumentId,
                    doc.Url LinkUrl,
	                note.dteDateTime [{ColumnIds.Date}],
	                'Note' [{ColumnIds.Source}],
	                {(int)AttachmentsSource.Note} SourceId,
                    null ElementId,
	                note.txtSubject [{ColumnIds.SourceName}],
	                null [{ColumnIds.DocumentType}],
                    null DocumentTypeId
                from tblNotice note
                join tDocument doc on doc.AMNoticeId = note.intNoticeId
                where note.lintNodeId = @objectId and note.RemovedDate is null

                union all

                select
	                doc.sDocument [{ColumnIds.Name}],
                    doc.iDocumentId DocumentId,
                    doc.Url LinkUrl,
	                doc.Created [{ColumnIds.Date}],
	                'Attachment' [{ColumnIds.Source}],
	                {(int)AttachmentsSource.Attachment} SourceId,
                    null ElementId,
	                null [{ColumnIds.SourceName}],
	                null [{ColumnIds.DocumentType}],
                    null DocumentTypeId
                from tDocument doc
                where doc.NodeId = @objectId
                ";

                // @objectId filters every branch, and the current person's id is bound as
                // @personId alongside the spliced rights-join text.
                _whereParameters.Add("objectId", ((AttachmentsGrid)_grid).EntityId, DbType.Int32);
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            }
        }
    }
}
