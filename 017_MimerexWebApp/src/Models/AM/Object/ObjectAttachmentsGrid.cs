/*
 * Lists every file tied to one object by merging three SQL sources with union all: documents
 * linked through NodeDocument, files on the object's notes, and files attached straight to the
 * object. The grid's EntityId carries the object id. It is written into the initial select's
 * additional parameters and parsed back by the dictionary constructor, so later callbacks rebuild
 * a grid for the same object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;

namespace Mimerex.WebApp.Models.AM.Object
{
    public class ObjectAttachmentsGrid : AttachmentsGrid
    {
        public const string PROFILE_NAME = @"AM\ObjectAttachmentsGrid";

        public ObjectAttachmentsGrid(int objectId)
        {
            this.EntityId = objectId;
        }

        /// <summary>
        /// Throws if the EntityId key is missing or is not an integer, since int.Parse is applied
        /// to the indexer result.
        /// </summary>
        public ObjectAttachmentsGrid(Dictionary<string, string> additionalData)
            : this(int.Parse(additionalData["EntityId"]))
        {
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["EntityId"] = this.EntityId.ToString();
        }


        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model takes the grid-only response; any callback model is passed to the
            // response along with the grid.
            if(model == null)
            {
                return new ObjectAttachmentsSelectResponse(this);
            }
            else
            {
                return new ObjectAttachmentsSelectResponse(model, this);
            }
        }

        public class ObjectAttachmentsSelectResponse : SelectCallbackResponse
        {
            public ObjectAttachmentsSelectResponse(ObjectAttachmentsGrid grid)
                : base(grid)
            {
            }

            public ObjectAttachmentsSelectResponse(CallbackModel model, ObjectAttachmentsGrid grid) :
                base(model, grid)
            {

            }

            protected override void FormatQuery()
            {
                AMDocumentsPermissionHelper permissionHelper = new AMDocumentsPermissionHelper();

                // Each branch returns the same ten columns in the same order, padding with nulls,
                // and SourceId 0, 1 or 2 tags the branch. Only the documents branch gets the
                // rights join text. For its SourceName, IdNumber 'A12' with Name 'Lease' gives
                // 'A12 Lease', a null IdNumber gives just the name, and a null Name gives 'A12 '.
                this._query = $@"
                select
	                doc.sDocument [Name],
                    doc.iDocumentId DocumentId,
                    doc.Url LinkUrl,
	                amdoc.CreatedDate [Date],
	                'Document' Source,
	                0 SourceId,
                    amdoc.id ElementId,
	                case when amdoc.IdNumber is null then '' else amdoc.IdNumber + ' ' end + isnull(amdoc.Name, '') SourceName,
	                dict.txtText DocumentType,
                    amdoc.lintDocumentKindId DocumentTypeId
                from tblDocument amdoc
                join tDocument doc on doc.AMDocumentId = amdoc.id
                join NodeDocument nd on nd.AMDocumentId = amdoc.id
                join tblDict dict on dict.lintDocumentKindId = amdoc.lintDocumentKindId
                { permissionHelper.RightsJoin(false) }
                where nd.lintNodeId = @objectId 
                    and amdoc.dteRemoved is null
                    and nd.RemovedDate is null

                union all

                select
	                doc.sDocument [Name],
                    doc.iDocumentId DocumentId,
                    doc.Url LinkUrl,
	                note.dteDateTime [Date],
	                'Note' Source,
	                1 SourceId,
                    null ElementId,
	                note.txtSubject SourceName,
	                null DocumentType,
                    null DocumentTypeId
                from tblNotice note
                join tDocument doc on doc.AMNoticeId = note.intNoticeId
                where note.lintNodeId = @objectId and note.RemovedDate is null

                union all

                select
	                doc.sDocument [Name],
                    doc.iDocumentId DocumentId,
                    doc.Url LinkUrl,
	                doc.Created [Date],
	                'Attachment' Source,
	                2 SourceId,
                    null ElementId,
	                null SourceName,
	                null DocumentType,
                    null DocumentTypeId
                from tDocument doc
                where doc.NodeId = @objectId
                ";

                // The cast holds because both response constructors accept only an
                // ObjectAttachmentsGrid. The object id is bound as a parameter rather than written
                // into the SQL text.
                this._whereParameters.Add("objectId", ((ObjectAttachmentsGrid)this._grid).EntityId, DbType.Int32);
                // None of the literal SQL refers to @personId, so any use of it comes from the
                // inserted rights join.
                this._whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            }
        }
    }
}
