/*
 * Defines the asset documents grid: which columns it shows, how some cells and rows are styled,
 * and the SQL that fills it. Construction declares the columns and then loads the saved state for
 * the "Console\EnumDlg3" profile. A dictionary constructor can also set whether removed documents
 * are shown. Each select callback creates a DocumentsSelectResponse. Its query joins documents to
 * their folders and to the current person's folder rights, and it hides removed documents unless
 * the grid's ShowRemoved flag is set. Administrators get full change and remove rights on every
 * folder, with no filtering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag;
using Mimerex.WebApp.Models.AM.AMDocuments;

namespace Mimerex.WebApp.Models.AMDocuments;

public class AMDocumentsGrid : WebGrid
{
    /// <summary>
    /// Profile key under which this grid's saved column state is stored and loaded.
    /// </summary>
    public const string PROFILE_NAME = "Console\\EnumDlg3";
    public override bool CountTotalItems => true;

    /// <summary>
    /// Column identifiers. Most names match the column names or aliases that the query in
    /// DocumentsSelectResponse returns, and CustomViewParameters compares against these names as
    /// strings.
    /// </summary>
    public enum ColumnIds
    {
        txtDocumentKind,
        IdNumber,
        CreatedDate,
        txtLink,
        txtResellerCompany,
        txtSrcNodeName,
        txtDestNodeName,
        txtMemo,
        txtIdNumber2,
        sCreatedPersonName,
        dteRemoved,
        sRemovedPersonName,
        TransferConfirmTypeName,
        SignDate,
        SignedByText,
        SignComputer,
        DocumentFolder,
        Name,
        IssuedDate,
        LinkedObjectsCnt,
        LinkedLicensesCnt,
        
        cCheckBoxSelect
    }

    /// <summary>
    /// The column set is declared before LoadState runs, so the saved state is loaded onto a grid
    /// whose columns already exist.
    /// </summary>
    public AMDocumentsGrid() : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;

        AllowHighlight = true;
        AllowClickToUrl = true;

        DeclareColumns();
        LoadState();
    }
    
    /// <summary>
    /// A missing "showRemoved" key leaves the inherited ShowRemoved at its default. bool.Parse
    /// accepts only "true" or "false", ignoring case, and throws a FormatException on any other
    /// text.
    /// </summary>
    public AMDocumentsGrid(Dictionary<string, string> additionalData) : this()
    {
        if (additionalData.ContainsKey("showRemoved"))
            ShowRemoved = bool.Parse(additionalData["showRemoved"]);
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }
    
    /// <summary>
    /// The starting profile value comes from a localized resource string, not from code.
    /// </summary>
    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Asset_Documents_StateString;
    }

    /// <summary>
    /// A null model creates the response for the grid's first load. Otherwise the callback model,
    /// which carries the client's request, goes along with the grid.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new DocumentsSelectResponse(this);
        }
        else
        {
            return new DocumentsSelectResponse(model, this);
        }
    }

    /// <summary>
    /// Rows whose dteRemoved is set get the closed style. The class keeps a trailing space so more
    /// classes can be appended. This lookup relies on the dteRemoved data column declared in
    /// DeclareColumns, because the key must exist in rowData.
    /// </summary>
    public override string RowClass(IDictionary<string, object> rowData)
    {
        string css = "";
        if (rowData["dteRemoved"] != null)
        {
            css += "grid-ticket-closed ";
        }
        return css;
    }
    
    /// <summary>
    /// IssuedDate is passed with a "formatWithoutTime" key for the date cell view. The document
    /// kind cell gets one icon tuple built from the row's lintDocumentKindId cast to
    /// AMDocumentTypes. For example, id 2 becomes enum value 2, and that value's icon and type name
    /// are used. Convert.ToInt32 turns null into 0. Other columns fall back to the base behaviour.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == "IssuedDate")
        {
            return new() { {"value", rowData[dbColumn]}, {"formatWithoutTime", null} };
        }
        else if (dbColumn == "txtDocumentKind")
        {
            var openWithData = new Dictionary<string, object>();

            List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();
            AMDocumentTypes type = (AMDocumentTypes) Convert.ToInt32(rowData["lintDocumentKindId"]);
            icons.Add(new Tuple<string, string, string>(AMDocumentDetailInfoModel.GetTypeIcon(type), null, AMDocumentDetailInfoModel.GetTypeName(type)));
            openWithData.Add("icons", icons);
            
            return openWithData;
        }
        
        return base.CustomViewParameters(dbColumn, rowData);
    }

    /// <summary>
    /// Visible columns are added in display order. The trailing AddDataColumn calls carry id,
    /// dteRemoved, lintDocumentKindId and the two permission flags in each row, without showing
    /// them as columns, for RowClass and CustomViewParameters to read.
    /// </summary>
    public override void DeclareColumns()
    {
        // The selection checkbox column cannot be filtered and uses the permanent-checkbox flag.
        AddCheckboxColumn(ColumnIds.cCheckBoxSelect, gccfNoFilter | gccfAlignCenter | gccfPermanentCheckbox);

        AddDbColumn(Resources.Localization.Number, ColumnIds.IdNumber, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // Name
        AddDbColumn(Resources.Localization.Name, ColumnIds.Name, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // Type
        AddDbColumn(Resources.Localization.Type, ColumnIds.txtDocumentKind, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", gccfSortable | gccfAlignLeft);
        
        // txtIDNumber
        AddDbColumn(Resources.Localization.ExternalDocumentNumber, ColumnIds.txtIdNumber2, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // Published
        AddDbColumn(Resources.Localization.Published, ColumnIds.IssuedDate, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", gccfSortable | gccfAlignRight);
        
        // CreatedDate
        AddDbColumn(Resources.Localization.Created, ColumnIds.CreatedDate, SqlDbType.DateTime, flags: gccfSortable | gccfAlignRight);
        
        //sCreatedPersonName
        AddDbColumn(Resources.Localization.CreatedbyPerson, ColumnIds.sCreatedPersonName, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // Removed
        AddDbColumn(Resources.Localization.Deleted, ColumnIds.dteRemoved, SqlDbType.DateTime, flags: gccfSortable | gccfAlignRight);
        
        // sRemovedPersonName
        AddDbColumn(Resources.Localization.DeletedBy, ColumnIds.sRemovedPersonName, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);

        // txtMemo
        AddDbColumn(Resources.Localization.Notes, ColumnIds.txtMemo, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);

        // txtResellerCompany
        AddDbColumn(Resources.Localization.Vendor, ColumnIds.txtResellerCompany, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // txtSrcNodeName
        AddDbColumn(Resources.Localization.HandingOverPerson, ColumnIds.txtSrcNodeName, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // txtDestNodeName
        AddDbColumn(Resources.Localization.PersonAccepting, ColumnIds.txtDestNodeName, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // SignDate
        AddDbColumn(Resources.Localization.SignedDate, ColumnIds.SignDate, SqlDbType.DateTime, flags: gccfSortable | gccfAlignRight);
        
        // SignedByText
        AddDbColumn(Resources.Localization.SignedBy, ColumnIds.SignedByText, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // SignComputer
        AddDbColumn(Resources.Localization.SignedOnComputer, ColumnIds.SignComputer, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // TransferConfirmTypeName
        AddDbColumn(Resources.Localization.SignMethod, ColumnIds.TransferConfirmTypeName, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);

        // DocumentFolder
        AddDbColumn(Resources.Localization.DocumentFolder, ColumnIds.DocumentFolder, SqlDbType.NVarChar, flags: gccfSortable | gccfAlignLeft);
        
        // txtLink
        AddDbColumn(Resources.Localization.NumberOfAttachments, ColumnIds.txtLink, SqlDbType.Int, flags: gccfSortable | gccfAlignLeft);
        
        // LinkedObjectsCnt
        AddDbColumn(Resources.Localization.NumberOfObjects, ColumnIds.LinkedObjectsCnt, SqlDbType.Int, flags: gccfSortable | gccfAlignLeft);
        
        // LinkedLicensesCnt
        AddDbColumn(Resources.Localization.NumberOfLicenses, ColumnIds.LinkedLicensesCnt, SqlDbType.Int, flags: gccfSortable | gccfAlignLeft);

        // id
        AddDataColumn("id", true);
        // dteRemoved
        AddDataColumn("dteRemoved");
        // lintDocumentKindId
        AddDataColumn("lintDocumentKindId");
        // changePermission
        AddDataColumn("changePermission");
        // removePermission
        AddDataColumn("removePermission");
    }
    
    /// <summary>
    /// Newest documents come first when no other sort is chosen.
    /// </summary>
    public override string DefaultSortExpression()
    {
        return "CreatedDate DESC";
    }

    /// <summary>
    /// Builds the select statement and its parameters for the documents grid.
    /// </summary>
    public class DocumentsSelectResponse : SelectCallbackResponse
    {
        public DocumentsSelectResponse(AMDocumentsGrid grid) : base(grid) {}
        public DocumentsSelectResponse(CallbackModel model, AMDocumentsGrid grid) : base(model, grid) {}

        protected override void FormatQuery()
        {
            // TransferConfirmTypeName is filled only for document kind 2. SignedByText uses
            // SignedBy when it is set, and otherwise the name of the person in SignPersonId. The
            // inner join to DocumentFolder drops documents whose folder row is missing.
            // LinkedObjectsCnt counts only links that have not been removed, while
            // LinkedLicensesCnt counts all of them. The rights fragment sits between FROM and the
            // folder join.
            _query = $@"
                    SELECT
                        D.*,
                        (CASE intDocumentKindId WHEN 2 THEN TCT.Name ELSE NULL END) AS TransferConfirmTypeName,
                        case when D.SignedBy is not null then D.SignedBy else P.sPerson end AS SignedByText,
                        df.[Name] AS DocumentFolder,
                        (SELECT COUNT(*) from NodeDocument nd where D.id = nd.AMDocumentId AND nd.RemovedByPersonId IS NULL) AS LinkedObjectsCnt,
                        (SELECT COUNT(*) from LicHistDocument lhd where D.id = lhd.AMDocumentId) AS LinkedLicensesCnt,
                        rights.changePermission,
                        rights.removePermission
                    FROM wDocument D
                    {Rights()}
                    JOIN DocumentFolder as df ON df.id = D.DocumentFolderId
                    LEFT JOIN TransferConfirmType TCT ON TCT.id = D.TransferConfirmTypeId
                    LEFT JOIN tPerson P ON P.iPersonId = D.SignPersonId
                    WHERE (D.dteRemoved is null or @showRemoved = 1)";
            
            // personId is added for every user, although only the non-admin rights fragment refers
            // to it.
            _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            _whereParameters.Add("showRemoved", ((AMDocumentsGrid)_grid).ShowRemoved, DbType.Boolean);
        }

        /// <summary>
        /// For a non-admin, an inner join keeps only folders the person can read, either through a
        /// direct right or through one of their roles. It takes the maximum per folder, so any
        /// single granting row wins. For example, a direct row with CanModify 0 and a role row with
        /// CanModify 1 give changePermission 1. Administrators get constant 1s through OUTER APPLY,
        /// so no row is filtered.
        /// </summary>
        private string Rights()
        {
            if (!PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                return $@"JOIN (
                        select distinct 
                            dfr.DocumentFolderId,
                            max(case when dfr.CanModify = 1 then 1 else 0 end) changePermission, 
                            max(case when dfr.CanDelete = 1 then 1 else 0 end) removePermission
                        from DocumentFolderRight dfr
                        left join tRolePerson rp on rp.liRolePersonRoleId = dfr.RoleId
                        where (dfr.PersonId = @personId or rp.liRolePersonPersonId = @personId) and dfr.CanRead = 1
                        group by dfr.DocumentFolderId
                    ) AS rights ON rights.DocumentFolderId = D.DocumentFolderId
                    ";
            }
            else
            {
                return @"OUTER APPLY (
                        SELECT 
                            1 as changePermission, 
                            1 as removePermission
                    ) AS rights
                    ";
            }
        }
    }
}
