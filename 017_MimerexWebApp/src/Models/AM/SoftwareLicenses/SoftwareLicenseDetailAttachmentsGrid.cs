/*
 * Lists the attachments of one software license. Its nested select response queries the documents
 * linked to the license, skipping removed ones. It splices in a rights join from
 * AMDocumentsPermissionHelper and binds the current person's id. The license id is kept in
 * EntityId and round-trips through the "EntityId" callback parameter, so the dictionary
 * constructor can rebuild the grid.
 */
using Mimerex.WebApp.Models.AM.AMDocuments;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses;

public class SoftwareLicenseDetailAttachmentsGrid : AttachmentsGrid
{
    public const string PROFILE_NAME = "Console\\CLicHistDocumentsListPP.State";

    public SoftwareLicenseDetailAttachmentsGrid(int softwareLicenseId)
    {
        EntityId = softwareLicenseId;
    }
    /// <summary>
    /// Throws if "EntityId" is missing or not an integer. The key matches the one OnInitialSelect
    /// writes.
    /// </summary>
    public SoftwareLicenseDetailAttachmentsGrid(Dictionary<string, string> additionalData)
        : this(int.Parse(additionalData["EntityId"]))
    {
    }

    /// <summary>
    /// Vrati pociatocnu hodnotu profilu v pripade, ze nie je ulozeny v databaze
    /// </summary>
    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Asset_SoftwareLicenseDocumentGrid_StateString;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["EntityId"] = EntityId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        return model == null
                ? new SoftwareLicenseDetailDocumentsGridSelectResponse(this)
                : new SoftwareLicenseDetailDocumentsGridSelectResponse(model, this);
    }

    public class SoftwareLicenseDetailDocumentsGridSelectResponse : AttachmentsSelectResponse
    {
        public SoftwareLicenseDetailDocumentsGridSelectResponse(SoftwareLicenseDetailAttachmentsGrid grid)
            : base(grid)
        {
        }

        public SoftwareLicenseDetailDocumentsGridSelectResponse(CallbackModel model, SoftwareLicenseDetailAttachmentsGrid grid)
            : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            var amDocumentsPermissionHelper = new AMDocumentsPermissionHelper();
            // Returns one row per non-removed document linked through LicHistDocument. The inner
            // join on tblDict drops links with no matching document kind. SourceName joins
            // IdNumber and Name with a space: "D-12" and "Invoice" give "D-12 Invoice", and a null
            // IdNumber gives just "Invoice".
            _query = $@"
 select
		Doc.sDocument [Name],
		Doc.iDocumentId DocumentId,
		Doc.Url LinkUrl,
	    amdoc.CreatedDate [Date],
	    'Document' Source,
	    0 SourceId,
        amdoc.id ElementId,
	    case when amdoc.IdNumber is null then '' else amdoc.IdNumber + ' ' end + isnull(amdoc.Name, '') SourceName,
	    dict.txtText DocumentType,
        amdoc.lintDocumentKindId DocumentTypeId
    from LicHistDocument LD
        left join tDocument Doc on LD.AMDocumentId = Doc.AMDocumentId
		left join tblDocument amdoc on amdoc.id = LD.AMDocumentId
		join tblDict dict on dict.lintDocumentKindId = amdoc.lintDocumentKindId
		
		{amDocumentsPermissionHelper.RightsJoin(false)}
		where LD.LicHistId = @licenseId 
			and amdoc.dteRemoved is null
                ";
            _whereParameters.Add("licenseId", ((SoftwareLicenseDetailAttachmentsGrid)_grid).EntityId);
            // The query text written here has no @personId, so only the SQL returned by RightsJoin
            // can use this parameter.
            _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId);
        }
    }
}
