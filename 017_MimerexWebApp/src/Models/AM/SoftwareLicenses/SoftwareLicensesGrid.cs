/*
 * Lists software licence records in a server-side grid and shapes how each cell is shown.
 * Construction sets the grid flags, stores the optional object and product filters, declares the
 * columns and then loads saved state. The nested response class builds one SQL query from
 * fragments chosen by the current person's admin status, the two filters and whether any licence
 * custom column is visible, then binds the matching parameters. Rendering then maps the query's
 * computed values to cell parameters: the 999999 sentinel becomes "unlimited" text, document ids
 * become links and status strings become icons. The filters go out through OnInitialSelect under
 * the same keys the dictionary constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.API;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses;

public class SoftwareLicensesGrid : WebGrid
{
    public const string PROFILE_NAME = "SoftwareLicenses";

    public override bool CountTotalItems => true;
    
    /// <summary>
    /// Member names are turned into strings with ToString() and looked up in rowData, so each name
    /// must equal an alias produced by the query, with the spelling ProductLanguague kept as it is.
    /// The data members run from 0 to 27, and cCheckBoxSelect is set apart at 100.
    /// </summary>
    public enum ColumnIds
    {
        ProductName,
        ProductLanguague,
        LicenseType,
        ValidFrom,
        ValidTo,
        Person,
        Document,
        DocVendor,
        ActivationKey,
        InventoryNumber,
        Note,
        ValidLicenseCount,
        LicenseName,
        AssignedCount,
        ProductType,
        CostCenter,
        UpgradeTo,
        LicenseModel,
        CertificateNumber,
        CreatedDate,
        AvailableLicenseCount,
        ProductVendor,
        AutoAssign,
        Organization,
        LicenseIdInExternalSystem,
        RecordType,
        NoProductInstallation,
        Warning,
        cCheckBoxSelect = 100
    }

    /// <summary>
    /// A null or 0 value means no filter. Otherwise only licences with a tblLicHistItem row whose
    /// NodeId equals this value are listed.
    /// </summary>
    public int? ObjectId { get; set; }
    /// <summary>
    /// A null or 0 value means no filter. Otherwise licences of this product, or licences with a
    /// LicDowngrade row naming it, are listed.
    /// </summary>
    public int? ProductId { get; set; }


    /// <summary>
    /// The filters are assigned before DeclareColumns and LoadState run, and state is loaded only
    /// after the column set has been declared.
    /// </summary>
    public SoftwareLicensesGrid(int? objectId = null, int? productId = null) : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        
        ObjectId = objectId;
        ProductId = productId;
        
        DeclareColumns();

        LoadState();
    }
    
    /// <summary>
    /// Chains to the (null, null) constructor, so columns are declared and state is loaded before
    /// the filters are parsed. A missing key or a non-integer value leaves that filter null. For
    /// example, {"objectId":"42","productId":""} gives ObjectId 42 and ProductId null.
    /// </summary>
    public SoftwareLicensesGrid(Dictionary<string, string> additionalData) : this(null,null)
    {
        if (additionalData.ContainsKey("objectId") && int.TryParse(additionalData["objectId"], out var objectId))
        {
            ObjectId = objectId;
        }
        if (additionalData.ContainsKey("productId") && int.TryParse(additionalData["productId"], out var productId))
        {
            ProductId = productId;
        }
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Asset_SoftwareLicenses_StateString;
    }

    /// <summary>
    /// A null filter becomes an empty string through Nullable&lt;int&gt;.ToString(). The dictionary
    /// constructor's int.TryParse rejects that empty string, so a null filter read back through
    /// that constructor stays null.
    /// </summary>
    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["objectId"] = ObjectId.ToString();
        response.AdditionalParameters["productId"] = ProductId.ToString();
    }

    /// <summary>
    /// Without a callback model the response is built from the grid alone. With a model, both the
    /// model and the grid are passed to the base.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new SoftwareLicensesSelectResponse(this);
        }
        return new SoftwareLicensesSelectResponse(model, this);
    }

    /// <summary>
    /// Reads the filters and the active view by casting the base's _grid back to
    /// SoftwareLicensesGrid, so it works only with grids of that type.
    /// </summary>
    public class SoftwareLicensesSelectResponse: SelectCallbackResponse
    {
        public SoftwareLicensesSelectResponse(SoftwareLicensesGrid grid) : base(grid)
        {
        }

        public SoftwareLicensesSelectResponse(CallbackModel model, SoftwareLicensesGrid grid) : base(model, grid)
        {
        }

        /// <summary>
        /// The inner derived table L does the joins, and the outer SELECT adds Warning from L's
        /// columns. The interpolated fragments must stay paired. RightsJoin defines LRM, which
        /// ModifyRights reads for non-admins, and both use the same IsAMAdmin test. ModifyRights
        /// ends with a comma because Organization follows it. Each join fragment from
        /// ProductCondition(true) or ObjectCondition(true) introduces the alias LD or LHI, which
        /// the matching false fragment in WHERE uses. SELECT distinct folds together the identical
        /// rows that the one-row-per-item LHI join repeats.
        /// </summary>
        protected override void FormatQuery()
        {
            // Warning checks exceeded before disabled account. For example, ValidLicenseCount 5
            // with AssignedCount 7 gives LicenseIsExceeded. A NULL AssignedCount makes the
            // comparison unknown, so that row falls through to the next test.
            // AvailableLicenseCount is 999999 for LicTypeId 2 and 0 for an invalid licence.
            // Otherwise it is max(LicenseCount, 0) minus the assigned sum, so 10 with 3 assigned
            // gives 7, and -1 with 2 assigned gives -2. The assigned sum counts only items tied to
            // a node or an external object. RecordType is Active when IsValid is 1, ActiveInFuture
            // when the start date lies after GetDate(), and Archived otherwise. C takes, per
            // licence, the linked document of kind 4 with the highest id.
            _query = $@"
    SELECT
      L.*,
       CASE
          WHEN L.ValidLicenseCount < L.AssignedCount THEN '{Localization.LicenseIsExceeded}'
          WHEN L.HasAssignmentToDisabledAccount IS NOT NULL THEN '{Localization.LicenseAssignedToDisabledAccount}'
          ELSE ''
      END AS Warning
    FROM
    (
    SELECT distinct
	LH.intLicHistId         AS SoftwareLicenseId,
	LH.txtLicName           AS LicenseName,
	LH.dteDate              AS ValidFrom,
	LH.AutoAssign           AS AutoAssign,
	LH.CreatedDate          AS CreatedDate,
	LH.dteDateExpire        AS ValidTo,
	LH.dteUpgradeTo         AS UpgradeTo,
	LH.txtActivationKey     AS ActivationKey,
	LH.txtInventoryNum	    AS InventoryNumber,
	LH.txtDepartment	    AS CostCenter,
    LH.UId                  AS LicenseIdInExternalSystem,
    LH.IsValid                AS IsLicenseValid,
	LH.txtMemo			    AS Note,
    LH.NoProductInstallation NoProductInstallation,
	lk.LicKind              AS LicenseModel,
	LTP.LicType             AS LicenseType,
    CASE WHEN LH.IsValid = 1 THEN '{Localization.Active}' ELSE CASE WHEN LH.dteDate > GetDate() THEN '{Localization.ActiveInFuture}' ELSE '{Localization.Archived}' END END  AS RecordType,
	P.intProductId,
	P.txtProductName		AS ProductName,
	P.txtProductType		AS ProductType,	
	P.txtCompanyName		AS ProductVendor,
	P.txtProductCategory	AS ProductCategory,
	P.txtLang               AS ProductLanguague,
	U.sPerson               AS Person,
	D.IdNumber				AS Document,
    D.id    			    AS DocumentId,
    D.txtResellerCompany    AS DocVendor,
	D.txtLink				AS txtLink,
	C.IdNumber				AS CertificateNumber,
    C.CertificateNumberId   AS CertificateNumberId,
	P.bolValid              AS Valid,
	CASE
		WHEN LH.LicTypeId=2 THEN 999999
		WHEN LH.IsValid=0 THEN 0
		ELSE ISNULL(CASE WHEN LH.LicenseCount<0 THEN 0
			ELSE LH.LicenseCount
			END
		,0)
		- ISNULL(LA.intAssignedCount, 0)
	END	as AvailableLicenseCount,
	LA.intAssignedCount AS AssignedCount,
    CASE 
        WHEN LH.LicTypeId=2 THEN 999999
        WHEN LH.LicenseCount<0 THEN 0 ELSE
		CASE WHEN LH.IsValid=0 THEN 0 ELSE
			LH.LicenseCount
		END
	END ValidLicenseCount,
    {ModifyRights()}
	ISNULL(nc.OrganizationName, '{Localization.Unassigned}') as Organization,
    DA.lintLicHistId as HasAssignmentToDisabledAccount
    {SelectCustomColumns()}	
FROM
	tblLicHist AS LH
	join LicKind lk on lk.id=LH.LicKindId
    {RightsJoin()}
	INNER JOIN ( 
SELECT
	P_P.*,
	P_PT.txtProductType,	
	P_C.txtName				AS txtCompanyName,
	P_PC.txtProductCategory,
	P_L.txtLang,
	st.Name SamType,
	ps.ProductState ProductState,
	p.sPerson ModifiedPerson
FROM vProduct AS P_P
	join SamType st on st.id=P_P.SamTypeId
	join ProductState ps on ps.id=P_P.ProductStateId
	left join tPerson p on p.iPersonId=P_P.ProductStateModifiedPersonId
	INNER JOIN (SELECT intProductTypeId,txtProductType FROM vProductType) AS P_PT ON P_PT.intProductTypeId=P_P.lintProductTypeId
	LEFT JOIN tblCompany AS P_C ON P_C.intCompanyId=P_P.lintProducerCompanyId
	LEFT JOIN (SELECT intProductCategoryId,txtProductCategory FROM vProductCategory) AS P_PC ON P_PC.intProductCategoryId=P_P.lintProductCategoryId
	LEFT JOIN (SELECT intNameLangId,txtLang FROM vLang) AS P_L ON P_L.intNameLangId=P_P.lintLangId
) AS P ON LH.lintProductId=P.intProductId	
	LEFT JOIN 
		(SELECT
			lintLicHistId,
			SUM(LicensesCount) AS intAssignedCount
		FROM tblLicHistItem
        WHERE NodeId IS NOT NULL OR ExternalObjectId IS NOT NULL
		GROUP BY lintLicHistId
		) AS LA ON LH.intLicHistId=LA.lintLicHistId
	LEFT JOIN tPerson AS U ON LH.CreatedPersonId=U.iPersonId
	LEFT JOIN vLicHist_InvoiceDocumentLast AS idl ON LH.intLicHistId=idl.LicHistId
	LEFT JOIN vDocument AS D ON idl.AMDocumentId=D.id
	OUTER APPLY (SELECT TOP 1 IdNumber, d.id as CertificateNumberId FROM LicHistDocument AS lhd
		INNER JOIN tblDocument AS d ON d.id=lhd.AMDocumentId and lintDocumentKindId=4
		WHERE lhd.LicHistId=LH.intLicHistId
		ORDER BY d.id DESC
	) AS C
    {CustomColumnsJoin()}
	LEFT JOIN LicType AS LTP ON LTP.id = LH.LicTypeId
	left join ProductCust CPC on CPC.ProductId=LH.lintProductId
	left join NodeCust nc on nc.NodeId = LH.OrganizationNodeId
    {ProductCondition(true)}
    {ObjectCondition(true)}
    left join
    (select
	    distinct lhi.lintLicHistId
    from tblLicHistItem lhi
	join tblNode n on n.intNodeId=lhi.NodeId
	join ClassKind ck on ck.ClassId=n.lintClassId
	join tblKind k on k.intKindId=ck.KindId and k.intKindCode=144
	join NodeCust nc on nc.NodeId=lhi.NodeId
	join tblKindValue kv on kv.lintKindId=k.intKindId and kv.txtValue=nc.AccountIsDisabled and kv.KindValueBehaviorId=1) as DA on DA.lintLicHistId = LH.intLicHistId
	WHERE InvalidatedDate is null {ProductCondition(false)} {ObjectCondition(false)} ) AS L";
        
            // All three parameters are added on every call, even when a filter is null and its
            // fragment is empty. personId is referenced only by RightsJoin's non-admin SQL.
            _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            _whereParameters.Add("productId",((SoftwareLicensesGrid) _grid).ProductId, DbType.Int32);
            _whereParameters.Add("objectId",((SoftwareLicensesGrid) _grid).ObjectId, DbType.Int32);
        }

        /// <summary>
        /// Uses an inner JOIN, and only while a CLICHIST custom column is visible. During that
        /// time, licences without a LicHistCust row drop out of the results.
        /// </summary>
        private string CustomColumnsJoin()
        {
            if (((SoftwareLicensesGrid) _grid).ActiveView.IsAnyCustomColumnVisible("CLICHIST")) {
                return "JOIN LicHistCust AS CLICHIST on CLICHIST.LicHistId = LH.intLicHistId";
            } else {
                return "";
            }
        }

        /// <summary>
        /// Admins get CanModify fixed at 1. For others the value is 1 only when the LRM left join
        /// from RightsJoin found a modify-rights row.
        /// </summary>
        private string ModifyRights()
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                return "cast(1 as bit) CanModify,";
            }
            return "CAST((CASE WHEN LRM.PersonId IS NULL THEN 0 ELSE 1 END) AS BIT) AS CanModify,";
        }

        /// <summary>
        /// The inner join on read rights keeps only licences whose organization node the person may
        /// read. ISNULL(..., 0) on both sides lets a licence with no organization match a rights
        /// row whose NodeId is null. Admins get no join and see every licence that passes the other
        /// conditions.
        /// </summary>
        private string RightsJoin()
        {
            if (PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                return "";
            }
            return @"INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRR.PersonId = @personId
                                                                          LEFT JOIN vLicRight_Modify LRM ON ISNULL(LRM.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRM.PersonId = @personId";
        }

        /// <summary>
        /// joinPart true returns the join text and false returns the WHERE text. Both test the same
        /// condition, so they are either both empty or both present.
        /// </summary>
        private string ProductCondition(bool joinPart)
        {
            if (!((SoftwareLicensesGrid) _grid).ProductId.HasValue || ((SoftwareLicensesGrid) _grid).ProductId.Value==0)
            {
                return string.Empty;
            }

            return joinPart ? "left join LicDowngrade LD on LH.intLicHistId = LD.LicHistId" : "AND (LH.lintProductId = @productId or LD.ProductId = @productId)";
        }
        /// <summary>
        /// Like ProductCondition, the join and WHERE parts are empty or present together. The WHERE
        /// part refers to LHI, which exists only in the join part.
        /// </summary>
        private string ObjectCondition(bool joinPart)
        {
            if (!((SoftwareLicensesGrid) _grid).ObjectId.HasValue || ((SoftwareLicensesGrid) _grid).ObjectId.Value==0)
            {
                return string.Empty;
            }
            return  joinPart ? "LEFT JOIN tblLicHistItem LHI on LH.intLicHistId = LHI.lintLicHistId " : "AND LHI.NodeId = @objectId";    
        }
    }
    
    /// <summary>
    /// CreatedDate is the alias set in the query, so newly created licences come first.
    /// </summary>
    public override string DefaultSortExpression()
    {
        return "CreatedDate DESC";
    }

    /// <summary>
    /// IsLicenseValid is a hidden data column holding the query's IsValid value. The trailing space
    /// lets further class names be appended to the string.
    /// </summary>
    public override string RowClass(IDictionary<string, object> rowData)
    {
        string rowClass = "";
        if (!(bool)rowData["IsLicenseValid"])
        {
            rowClass += "grid-ticket-closed ";
        }
        return rowClass;
    }
    
    /// <summary>
    /// Each branch handles one column and returns its parameters. Document and CertificateNumber
    /// fall through to the base implementation when they have no text or no id.
    /// </summary>
    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == ColumnIds.RecordType.ToString()) 
        {
            var viewParameters = new Dictionary<string, object>();
            var icons = new List<Tuple<string, string, string>>();
            // Compares against the same Localization strings the query wrote into RecordType, so a
            // text matching none of the three produces an empty icon list. Active adds a text-only
            // entry with an empty icon and colour.
            string text = rowData[ColumnIds.RecordType.ToString()].ToString();
            if (text == Localization.Active)
            {
                icons.Add(new Tuple<string, string, string>("", "", Localization.Active));
            }

            if (text == Localization.ActiveInFuture)
            {
                icons.Add(new Tuple<string, string, string>("hourglass_half_20_regular","fabric-icon__yellow",Localization.ActiveInFuture));
            }
            
            if (text == Localization.Archived)
            {
                icons.Add(new Tuple<string, string, string>("dismiss_20_regular","disabled-color", Localization.Archived));
            }
            
            viewParameters.Add("icons",icons);
            return viewParameters; 
        }
        // A link to the document's Index action is built only when both the document number and
        // DocumentId from the same row are present. The link opens in a new tab.
        if (dbColumn == ColumnIds.Document.ToString())
        {   
            string documentName = (string)rowData[ColumnIds.Document.ToString()];
            object AMDocumentId = rowData["DocumentId"];
            if (!string.IsNullOrEmpty(documentName) && AMDocumentId != null)
            {
                return new Dictionary<string,object>()
                {
                    { "text", documentName },
                    { "url", UrlHelper.DefaultAction("Index","AMDocument",new { Id = (int)(AMDocumentId) }) },
                    { "openNewTab", true },
                    { "showLink", true },
                    { "hiddenLink", false }
                };
              
            }
        }

        if (dbColumn == ColumnIds.ValidLicenseCount.ToString())
        {
            var viewParameters = new Dictionary<string, object>();
            
            // 999999 is the query's marker for LicTypeId 2, so it is shown as Unlimited2. Any
            // other value is shown as its number, for example 0 for an invalid licence.
            int validCount = int.Parse(rowData[ColumnIds.ValidLicenseCount.ToString()].ToString());
            viewParameters.Add("customText", validCount==999999 ? Localization.Unlimited2 : validCount.ToString());
            viewParameters.Add("maxImagesCount", 0);
            return viewParameters; 
        }
        if (dbColumn == ColumnIds.AvailableLicenseCount.ToString())
        {
            var viewParameters = new Dictionary<string, object>();
            
            // Uses the same 999999 marker. Counts below zero come straight from the subtraction in
            // the query and are shown as is, for example "-2".
            int availableCount = int.Parse(rowData[ColumnIds.AvailableLicenseCount.ToString()].ToString());
            viewParameters.Add("customText", availableCount==999999 ? Localization.Unlimited2 : availableCount.ToString());
            viewParameters.Add("maxImagesCount", 0);
            return viewParameters; 
        }

        if (dbColumn == ColumnIds.CertificateNumber.ToString())
        {
            string certNumber = (string)rowData[ColumnIds.CertificateNumber.ToString()];
            // Same link rule as Document, using the id of the newest kind-4 document chosen by the
            // query's OUTER APPLY.
            object certId = rowData["CertificateNumberId"];
            if (!string.IsNullOrEmpty(certNumber) && certId != null)
            {
                return new Dictionary<string,object>()
                {
                    { "text", certNumber },
                    { "url", UrlHelper.DefaultAction("Index","AMDocument",new { Id = (int)certId}) },
                    { "openNewTab", true },
                    { "showLink", true },
                    { "hiddenLink", false }
                };
            }
        }

        if (dbColumn == ColumnIds.Warning.ToString())
        {
            var viewParameters = new Dictionary<string, object>();
            var icons = new List<Tuple<string, string, string>>();
            // An empty Warning from the query's ELSE branch matches neither string and yields an
            // empty icon list. Either warning gets the red icon, with its own text as the tooltip
            // value.
            string text = rowData[ColumnIds.Warning.ToString()].ToString();
            if (text == Localization.LicenseIsExceeded || text == Localization.LicenseAssignedToDisabledAccount)
            {
                icons.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", text));
            }

            viewParameters.Add("icons",icons);
            return viewParameters; 
        }
        
        return base.CustomViewParameters(dbColumn, rowData);   
    }
    
    /// <summary>
    /// Columns drawn with FabricIconStringCell (Warning, AvailableLicenseCount, ValidLicenseCount,
    /// RecordType) and LinkCell (CertificateNumber, Document) each have a matching branch in
    /// CustomViewParameters that supplies their "icons", "customText" or link parameters.
    /// </summary>
    public override void DeclareColumns()
    {
        AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
        AddDbColumn(Localization.Warning, ColumnIds.Warning, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.ActivationKey, ColumnIds.ActivationKey, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.AssetNumber, ColumnIds.InventoryNumber, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.LicensesAssigned, ColumnIds.AssignedCount, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.AutomaticAssignment, ColumnIds.AutoAssign, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.WithoutInstallableApplications, ColumnIds.NoProductInstallation, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.AvailableLicenses, ColumnIds.AvailableLicenseCount, SqlDbType.Int, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
       
        AddDbColumn(Localization.CertificateNumber, ColumnIds.CertificateNumber, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.CostCenter, ColumnIds.CostCenter, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Created, ColumnIds.CreatedDate, SqlDbType.Date, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Document, ColumnIds.Document, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        AddDbColumn(Localization.LicenseIdInExternalSystem, ColumnIds.LicenseIdInExternalSystem, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.LicenseType, ColumnIds.LicenseType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.QuantityUnit, ColumnIds.LicenseModel, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.LicenseName, ColumnIds.LicenseName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Notes, ColumnIds.Note, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Organization, ColumnIds.Organization, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.CreatedbyPerson, ColumnIds.Person, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.ProductLanguage, ColumnIds.ProductLanguague, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.Product, ColumnIds.ProductName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.ProductType, ColumnIds.ProductType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.ProductVendor, ColumnIds.ProductVendor, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        
        AddDbColumn(Localization.UpgradeTo, ColumnIds.UpgradeTo, SqlDbType.Date, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
        AddDbColumn(Localization.ValidFrom, ColumnIds.ValidFrom, SqlDbType.Date, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
        AddDbColumn(Localization.Quantity, ColumnIds.ValidLicenseCount, SqlDbType.Int, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.ValidTo, ColumnIds.ValidTo, SqlDbType.Date, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignRight);
        AddDbColumn(Localization.DocumentVendor, ColumnIds.DocVendor, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn(Localization.RecordType, ColumnIds.RecordType, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        // These row values are not declared as display columns but are read elsewhere.
        // IsLicenseValid is used by RowClass, and DocumentId and CertificateNumberId are used to
        // build links in CustomViewParameters.
        AddDataColumn("SoftwareLicenseId", true);
        AddDataColumn("IsLicenseValid");
        AddDataColumn("DocumentId");
        AddDataColumn("CertificateNumberId");
        AddDataColumn("CanModify");
        AddDataColumn(ColumnIds.ValidFrom.ToString());
        
        
        // Adds the LicHistCust custom columns. While any CLICHIST custom column is visible,
        // CustomColumnsJoin joins LicHistCust into the query under that alias.
        AddCustomColumns("LicHistCust", PrefixLicense);
    }
}
