/*
 * Lists the license history records related to one software license, showing each related ("End")
 * license's fields next to the "FromLicense" ("Begin") fields. The constructor stores the license
 * id, declares the columns and loads saved state. OnInitialSelect sends the id back in the
 * callback parameters so that the dictionary constructor can rebuild the grid on later callbacks.
 * The nested select response queries a table-valued function for that id and adds a computed
 * canRead flag. CustomViewParameters then uses canRead to decide whether each related license name
 * is shown as a link.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
    public class SoftwareLicenseDetailRelatedLicensesGrid : WebGrid
    {   
        /// <summary>
        /// Passed to the base constructor as the profile name.
        /// </summary>
        public const string PROFILE_NAME = "LicenseRelations";
        public int SoftwareLicenseId { get; set; }

        /// <summary>
        /// The id and the display flags are assigned before DeclareColumns and LoadState run, so
        /// both calls see the finished configuration.
        /// </summary>
        public SoftwareLicenseDetailRelatedLicensesGrid(int softwareLicenseId)
            : base(PROFILE_NAME)
        {
            SoftwareLicenseId = softwareLicenseId;
            AllowHighlight = true;
            AllowClickToUrl = true;
            ProfileType = GridProfileType.AM;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from callback data, using the "softwareLicenseId" value written by
        /// OnInitialSelect. A missing key throws KeyNotFoundException and a non-numeric value
        /// throws FormatException; for example "42" gives a grid for license 42.
        /// </summary>
        public SoftwareLicenseDetailRelatedLicensesGrid(Dictionary<string, string> additionalData)
            : this(int.Parse(additionalData["softwareLicenseId"]))
        {
        }

        /// <summary>
        /// The default profile comes from a localized resource string rather than being built from
        /// the declared columns.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            return Localization.Asset_SoftwareLicenseRelationsGrid_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Storing the id as a string here lets the dictionary constructor parse it back on the
            // next callback, so both sides must use the same key.
            response.AdditionalParameters["softwareLicenseId"] = SoftwareLicenseId.ToString();
        }



        /// <summary>
        /// A null model builds the response from the grid alone; otherwise the callback model's
        /// settings are passed along with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            return model == null
                ? new SoftwareLicenseDetailRelatedLicensesGridSelectResponse(this)
                : new SoftwareLicenseDetailRelatedLicensesGridSelectResponse(model, this);
        }

        /// <summary>
        /// Builds the SQL for this grid and its parameters on each select callback.
        /// </summary>
        public class SoftwareLicenseDetailRelatedLicensesGridSelectResponse : SelectCallbackResponse
        {
            public SoftwareLicenseDetailRelatedLicensesGridSelectResponse(SoftwareLicenseDetailRelatedLicensesGrid grid)
                : base(grid)
            {
            }

            public SoftwareLicenseDetailRelatedLicensesGridSelectResponse(CallbackModel model, SoftwareLicenseDetailRelatedLicensesGrid grid)
                : base(model, grid)
            {
            }

            /// <summary>
            /// The canRead expression from CanRead is concatenated into the select list, so every
            /// row carries a 0/1 flag that CustomViewParameters reads later.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = @"select *, canRead = " + CanRead() + @" 
                            from dbo.ftLicHistRelations(@softwareLicenseId) LHR";

                // The cast holds because both constructors accept only this grid type. The
                // parameter names must match the @softwareLicenseId and @personId placeholders in
                // the query text.
                _whereParameters.Add("softwareLicenseId", ((SoftwareLicenseDetailRelatedLicensesGrid)_grid).SoftwareLicenseId, DbType.Int32);
                // @personId is added even when CanRead returns the constant "1" and the query
                // never references it.
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            }

            private string CanRead()
            {
                if (!PersonPrincipal.CurrentPerson.IsAMAdmin())
                {
                    return @"case when exists(SELECT TOP 1 1 FROM tblLicHist LH
			                                                left join tblLicHistItem LHI on LHI.lintLicHistId = LH.intLicHistId
			                                                INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRR.PersonId = @personId
			                                                where LH.intLicHistId = LHR.EndLicHistId) THEN 1 ELSE 0 END";
                }
                // Admins see every row as readable, so each related license name can be shown as a
                // link.
                return "1";
            }
        }

        /// <summary>
        /// The member names are also used as database column names through ToString, for example in
        /// CustomViewParameters and DefaultSortExpression. Renaming a member therefore changes the
        /// column it reads.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect,
            EndLicHistRelation,
            Straight,
            ModifiedDate,
            ModifiedByPerson,
            EndDteDate,
            EndTxtLicName,
            EndTxtProductName,
            coEndLicCount,
            EndTxtResellerCompany,
            EndTxtLicType,
            EndTxtProductType,
            EndIntCurrentCount,
            EndIntAssignedCount,
            EndDteDateExpire,
            EndTxtActivationKey,
            EndTxtInventoryNum,
            EndTxtInvoice,
            EndTxtLang,
            EndBolDowngrade,
            EndTxtMemo,

            BeginDteDate,
            BeginTxtLicName,
            BeginTxtProductName,
            BeginTxtResellerCompany,
            BeginTxtLicType,
            BeginTxtProductType,
            BeginIntCurrentCount,
            BeginIntAssignedCount,
            BeginDteDateExpire,
            BeginTxtActivationKey,
            BeginTxtInventoryNum,
            BeginTxtInvoice,
            BeginTxtLang,
            BeginBolDowngrade,
            BeginTxtMemo,
            BeginLicHistRelation,
        }

        /// <summary>
        /// Only the EndTxtLicName cell gets custom parameters; every other column falls back to the
        /// base implementation. EndLicHistId is cast directly to int, so it must come back from the
        /// query as a boxed int.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Both EndLicHistId and canRead are available in rowData only because DeclareColumns
            // registers them as data columns.
            if (dbColumn == ColumnIds.EndTxtLicName.ToString() && rowData[@"EndLicHistId"] != null)
            {
                return new Dictionary<string, object>
                {
                    {"text", rowData[@ColumnIds.EndTxtLicName.ToString()]},
                    {"url", UrlHelper.Action("Index","SoftwareLicense",new {id = (int) rowData[@"EndLicHistId"]})},
                    {"showLink", rowData["canRead"].ToString() == "1" ? true : false },
                    {"openNewTab", true},
                };
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // The checkbox column has no filter, is centered and is flagged as permanent, unlike
            // the sortable data columns that follow.
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            // The first data column is the relation type, which is also the default sort column in
            // DefaultSortExpression.
            AddDbColumn(Localization.RelationType, ColumnIds.EndLicHistRelation, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Direct, ColumnIds.Straight, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ModifiedDate, ColumnIds.ModifiedDate,SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ModifiedByPerson, ColumnIds.ModifiedByPerson, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ValidFrom, ColumnIds.EndDteDate, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // Only this column names a cell template; it receives the text, url, showLink and
            // openNewTab values built in CustomViewParameters.
            AddDbColumn(Localization.LicenseName, ColumnIds.EndTxtLicName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Product, ColumnIds.EndTxtProductName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Vendor, ColumnIds.EndTxtResellerCompany, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LicenseType, ColumnIds.EndTxtLicType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ProductType, ColumnIds.EndTxtProductType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ValidLicenses, ColumnIds.EndIntCurrentCount, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LicensesAssigned, ColumnIds.EndIntAssignedCount, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ValidTo, ColumnIds.EndDteDateExpire, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ActivationKey, ColumnIds.EndTxtActivationKey, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.AssetNumber, ColumnIds.EndTxtInventoryNum, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Document, ColumnIds.EndTxtInvoice, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ProductLanguage, ColumnIds.EndTxtLang, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SubstituteProducts, ColumnIds.EndBolDowngrade, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Notes, ColumnIds.EndTxtMemo, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // From here the columns come from the Begin* fields and carry FromLicense labels,
            // mirroring the End* columns above.
            AddDbColumn(Localization.FromLicenseValidFrom, ColumnIds.BeginDteDate, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseProduct, ColumnIds.BeginTxtLicName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseLicenseName, ColumnIds.BeginTxtProductName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseVendor, ColumnIds.BeginTxtResellerCompany, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseLicenseType, ColumnIds.BeginTxtLicType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseProductType, ColumnIds.BeginTxtProductType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseValidLicenses, ColumnIds.BeginIntCurrentCount, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseAllocatedLicense, ColumnIds.BeginIntAssignedCount, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseValidTo, ColumnIds.BeginDteDateExpire, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseActivationKey, ColumnIds.BeginTxtActivationKey, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseInventoryNumber, ColumnIds.BeginTxtInventoryNum, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseDocument, ColumnIds.BeginTxtInvoice, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseProductLanguage, ColumnIds.BeginTxtLang, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseSubstituteProducts, ColumnIds.BeginBolDowngrade, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseNote, ColumnIds.BeginTxtMemo, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.FromLicenseLinkType, ColumnIds.BeginLicHistRelation, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // These three values are read by code rather than declared as display columns.
            // EndLicHistId and canRead are looked up by name in CustomViewParameters, so removing
            // either breaks the link cell.
            AddDataColumn("id", true);
            AddDataColumn("EndLicHistId");
            AddDataColumn("canRead");
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string DefaultSortExpression()
        {
            // Sorting uses the enum name "EndLicHistRelation" as the column expression, which must
            // match the column the function returns.
            return ColumnIds.EndLicHistRelation.ToString();
        }
    }
}
