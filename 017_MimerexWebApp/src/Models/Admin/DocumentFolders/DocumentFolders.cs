/*
 * Manages document folders and the per-folder rights of roles or people, along with two admin
 * grids that list them. DocumentFolderModel converts between edit view models and entities through
 * DocumentFolderMapper and sends every read, write and delete to a folder service it creates
 * itself. For rights, it packs the separate PersonId and RoleId into one MemberId plus an IsPerson
 * flag for editing, then unpacks them before saving. DocumentFoldersGrid lists all folders.
 * DocumentFolderRightsGrid is bound to one folder id, which it carries through callbacks and uses
 * as its SQL filter.
 */
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Mappers.AM;
using System.Data;
using Mimerex.WebApp.Infrastructure.Attributes;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.Admin.DocumentFolders;

public class DocumentFolderModel : DocumentFolder
{
    /// <summary>
    /// Each model instance creates its own service, and every method here goes through that one
    /// instance.
    /// </summary>
    private IDocumentFolderService documentFolderService = new DocumentFolderService();

    public EditDocumentFolderViewModel ToEditDocumentFolderViewModel(int id)
    {
        var documentFolder = documentFolderService.GetFolderById(id);
        return DocumentFolderMapper.ToEditDocumentFolderViewModel(documentFolder);
    }

    public string GetDocumentFolderNameById(int id)
    {
        // Reads Name straight off the lookup result, so it relies on a folder being returned for
        // id.
        return documentFolderService.GetFolderById(id).Name;
    }

    public void CreateOrUpdateDocumentFolder(EditDocumentFolderViewModel model)
    {
        DocumentFolder documentFolder = DocumentFolderMapper.ToDocumentFolder(model);
        documentFolderService.UpdateOrCreateDocumentFolder(documentFolder);
    }

    /// <summary>
    /// Returns the service's integer result unchanged.
    /// </summary>
    public int DeleteDocumentFolder(IEnumerable<int> ids)
    {
        return documentFolderService.DeleteDocumentFolder(ids);
    }

    public bool IsNameAlreadyUsed(int id, string name)
    {
        return documentFolderService.IsFolderNameAlreadyUsed(id, name);
    }

    /// <summary>
    /// Builds the edit view of one right with two lookups: the right itself, then its folder for
    /// the name. MemberId takes PersonId when it is set, otherwise RoleId, so a right is expected
    /// to carry one of them; with neither, RoleId.Value throws InvalidOperationException. Example:
    /// PersonId null and RoleId 7 give IsPerson false and MemberId 7.
    /// </summary>
    public EditDocumentFolderRightViewModel ToEditDocumentFolderRightViewModel(int id)
    {
        var documentFolderRight = DocumentFolderMapper.ToEditDocumentFolderRightViewModel(documentFolderService.GetFolderRightById(id));
        documentFolderRight.FolderName = documentFolderService.GetFolderById(documentFolderRight.DocumentFolderId).Name;
        documentFolderRight.IsPerson = documentFolderRight.PersonId.HasValue;
        documentFolderRight.MemberId = documentFolderRight.PersonId ?? documentFolderRight.RoleId.Value;
        return documentFolderRight;
    }

    public EditDocumentFolderRightViewModel TransformMemberId(EditDocumentFolderRightViewModel model)
    {
        // Reverses the packing in ToEditDocumentFolderRightViewModel. Exactly one of PersonId or
        // RoleId receives MemberId, and the other is cleared. With IsPerson true and MemberId 42,
        // PersonId becomes 42 and RoleId becomes null. The passed model is changed in place and
        // then returned.
        model.PersonId = !model.IsPerson ? null : model.MemberId;
        model.RoleId = model.IsPerson ? null : model.MemberId;
        return model;
    }

    public void CreateOrUpdateFolderRight(EditDocumentFolderRightViewModel model)
    {
        // Splitting happens before mapping, so the entity is built from PersonId and RoleId values
        // that agree with IsPerson and MemberId.
        model = TransformMemberId(model);

        DocumentFolderRight folderRight = TransformFolderRights(DocumentFolderMapper.ToDocumentFolderRight(model));
        documentFolderService.UpdateOrCreateFolderRight(folderRight);
    }

    public void DeleteFolderRight(IEnumerable<int> ids)
    {
        documentFolderService.DeleteFolderRight(ids);
    }

    public bool IsRoleOrPersonAlreadyAssigned(int folderRightId, int documentFolderId, int? roleId, int? personId)
    {
        return documentFolderService.IsRoleOrPersonAlreadyAssigned(folderRightId, documentFolderId, roleId, personId);
    }

    /// <summary>
    /// Stores a cleared right as null rather than false, while true and null pass through
    /// unchanged. Example: CanRead false, CanModify true and CanDelete null become null, true and
    /// null.
    /// </summary>
    private DocumentFolderRight TransformFolderRights(DocumentFolderRight folderRight)
    {
        folderRight.CanRead = folderRight.CanRead == false ? null : folderRight.CanRead;
        folderRight.CanModify = folderRight.CanModify == false ? null : folderRight.CanModify;
        folderRight.CanDelete = folderRight.CanDelete == false ? null : folderRight.CanDelete;
        return folderRight;
    }
}

/// <summary>
/// Tagged with AccessAuthorize for the Administrator and SettingsManager roles, as
/// DocumentFoldersGrid is.
/// </summary>
[AccessAuthorize(Roles = "Administrator, SettingsManager")]
public class DocumentFolderRightsGrid : WebGrid
{
    public const string PROFILE_NAME = "WebApp\\DocumentFolderRightsGrid";

    /// <summary>
    /// The member names after CheckBoxSelect match the aliases selected in FormatQuery.
    /// DefaultSortExpression builds its bracketed column name from RoleOrPersonName.
    /// </summary>
    public enum ColumnIds { CheckBoxSelect, RoleOrPersonName, CanRead, CanModify, CanDelete, Tenant }

    public int DocumentFolderId { get; set; }

    public DocumentFolderRightsGrid(int documentFolderId) : base(PROFILE_NAME)
    {
        DocumentFolderId = documentFolderId;
        AllowHighlight = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// Rebuilds the grid from callback data. A missing documentFolderId key throws
    /// KeyNotFoundException, and a non-numeric value makes int.Parse throw FormatException.
    /// </summary>
    public DocumentFolderRightsGrid(Dictionary<string, string> additionalData) : this(int.Parse(additionalData["documentFolderId"])) { }

    public override void DeclareColumns()
    {
        AddCheckboxColumn(
                    ColumnIds.CheckBoxSelect,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
        AddDbColumn(Resources.Localization.GroupPerson, ColumnIds.RoleOrPersonName, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.ReadRight, ColumnIds.CanRead, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.EditRight, ColumnIds.CanModify, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.DeleteRight, ColumnIds.CanDelete, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

        // Hidden columns keep each row's own id, folder id, person id and role id next to the
        // displayed name.
        AddDataColumn("id", true);
        AddDataColumn("DocumentFolderId");
        AddDataColumn("PersonId");
        AddDataColumn("RoleId");
    }

    public override string DefaultSortExpression()
    {
        return $"[{ColumnIds.RoleOrPersonName}] ASC";
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // Stores the folder id under the same key the dictionary constructor reads, so a grid
        // rebuilt from these parameters stays on this folder.
        response.AdditionalParameters["documentFolderId"] = DocumentFolderId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new DocumentFolderRightSelectResponse(this);
        }
        return new DocumentFolderRightSelectResponse(model, this);
    }

    public override string GetInitialProfileValue()
    {
        return Resources.Localization.DocumentFolderRights_StateString;
    }

    public class DocumentFolderRightSelectResponse : SelectCallbackResponse
    {
        public DocumentFolderRightSelectResponse(DocumentFolderRightsGrid grid) : base(grid) { }

        public DocumentFolderRightSelectResponse(CallbackModel model, DocumentFolderRightsGrid grid)
            : base(model, grid) { }

        protected override void FormatQuery()
        {
            // ISNULL prefers the person name over the role name, so a right with a person shows
            // that person. All joins are LEFT, so a right keeps its row even when its person, role
            // or tenant is missing. Tenant comes only through the role, so it is null when the
            // right has no role.
            _query = $@"
                SELECT dfr.id, 
                DocumentFolderId, 
                PersonId, 
                RoleId,
                ISNULL(sPerson, sRole) as RoleOrPersonName,
                CanRead, 
                CanModify, 
                CanDelete,
                t.[Name] as Tenant 
                FROM DocumentFolderRight dfr
                LEFT JOIN tPerson ON tPerson.iPersonId=PersonId
                LEFT JOIN tRole r ON r.iRoleId=RoleId
                LEFT JOIN AzureAdTenant t on r.AzureAdTenantId = t.id
                WHERE DocumentFolderId = @id";

            // The folder id is passed as an Int32 parameter bound to @id rather than being written
            // into the query text.
            _whereParameters.Add("id", ((DocumentFolderRightsGrid)_grid).DocumentFolderId, DbType.Int32);
        }
    }
}

[AccessAuthorize(Roles = "Administrator, SettingsManager")]
public class DocumentFoldersGrid : WebGrid
{
    public const string PROFILE_NAME = "WebApp\\DocumentFoldersGrid";

    public enum ColumnIds { CheckBoxSelect, Name, Objects, SwLicenses, Stocktakings }
    public override bool CountTotalItems { get { return true; } }

    public DocumentFoldersGrid() : base(PROFILE_NAME)
    {
        AllowHighlight = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// The dictionary is unused; this grid needs no context because it lists every folder.
    /// </summary>
    public DocumentFoldersGrid(Dictionary<string, string> additionalData) : this() { }

    public override void DeclareColumns()
    {
        AddCheckboxColumn(
                    ColumnIds.CheckBoxSelect,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
        AddDbColumn(Resources.Localization.DocumentFolders, ColumnIds.Name, SqlDbType.NVarChar, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        // Objects, SwLicenses and Stocktakings are declared as bit columns and read straight from
        // the DocumentFolder table.
        AddDbColumn(Resources.Localization.Objects, ColumnIds.Objects, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.SoftwareLicenses, ColumnIds.SwLicenses, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Resources.Localization.Stocktakings, ColumnIds.Stocktakings, SqlDbType.Bit, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
        AddDataColumn("id", true);
    }

    public override string DefaultSortExpression()
    {
        return $"[{ColumnIds.Name}] ASC";
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new DocumentFoldersSelectResponse(this);
        }
        return new DocumentFoldersSelectResponse(model, this);
    }

    public override string GetInitialProfileValue()
    {
        return Resources.Localization.DocumentFolders_StateString;
    }

    public class DocumentFoldersSelectResponse : SelectCallbackResponse
    {
        public DocumentFoldersSelectResponse(DocumentFoldersGrid grid) : base(grid) { }

        public DocumentFoldersSelectResponse(CallbackModel model, DocumentFoldersGrid grid)
            : base(model, grid) { }

        protected override void FormatQuery()
        {
            // There is no WHERE clause, so every folder row is returned. The selected names match
            // the ColumnIds members.
            _query = @"Select id, Name, Objects, SwLicenses, Stocktakings FROM DocumentFolder";
        }
    }
}
