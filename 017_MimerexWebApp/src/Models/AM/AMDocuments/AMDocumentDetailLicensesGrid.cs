/*
 * Lists the software license history rows linked to one document in a grid with its own AM
 * profile. The constructor declares the columns and then loads the saved state. OnInitialSelect
 * writes the document id into callback data under "amDocumentId", and the dictionary constructor
 * reads it back from there, so both must use the same key. The nested select response builds the
 * SQL, filtered by document and, for non-admins, by the person's read rights on each license's
 * organization node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.AM.AMDocuments
{
    public class AMDocumentDetailLicensesGrid : WebGrid
    {
        public int AMDocumentId { get; set; }
        public const string PROFILE_NAME = "AM\\DocumentLicensesGrid";
        /// <summary>
        /// Each id except CheckBoxSelect and empty has a column of the same name in the select
        /// query. No column is declared for empty.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect,
            txtLicName,
            LicenseCount,
            dteDate,
            dteDateExpire,
            dteUpgradeTo,
            LicType,
            empty,
            LicKind,
            txtActivationKey,
            txtInventoryNum,
            txtDepartment,
            txtName,
            FullName,
            txtProductType
        }

        /// <summary>
        /// Columns are declared before the saved profile state is loaded, so that state has columns
        /// to apply to.
        /// </summary>
        public AMDocumentDetailLicensesGrid(int amDocumentId)
            : base(PROFILE_NAME)
        {
            AMDocumentId = amDocumentId;
            AllowHighlight = true;
            ProfileType = GridProfileType.AM;
            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from callback data; for example {"amDocumentId":"42"} gives the grid
        /// for document 42. A missing key throws KeyNotFoundException, and a non-integer value
        /// throws FormatException.
        /// </summary>
        public AMDocumentDetailLicensesGrid(Dictionary<string, string> additionalData)
            : this(int.Parse(additionalData["amDocumentId"]))
        {
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Asset_DocumentObjectsGrid_StateString;
        }

        /// <summary>
        /// Puts the document id into the first response so that later callbacks can rebuild this
        /// grid through the dictionary constructor.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["amDocumentId"] = AMDocumentId.ToString();
        }

        /// <summary>
        /// A null model gives a response built from the grid alone; otherwise the callback model is
        /// passed on as well.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new AMDocumentDetailLicensesGridSelectResponse(this);
            }

            return new AMDocumentDetailLicensesGridSelectResponse(model, this);
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn(Localization.LicenseName, AMDocumentDetailLicensesGrid.ColumnIds.txtLicName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Count, AMDocumentDetailLicensesGrid.ColumnIds.LicenseCount, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.ValidFrom, AMDocumentDetailLicensesGrid.ColumnIds.dteDate, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.ValidTo, AMDocumentDetailLicensesGrid.ColumnIds.dteDateExpire, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.UpgradeTo, AMDocumentDetailLicensesGrid.ColumnIds.dteUpgradeTo, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.LicenseType, AMDocumentDetailLicensesGrid.ColumnIds.LicType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.QuantityUnit, AMDocumentDetailLicensesGrid.ColumnIds.LicKind, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.ActivationKey, AMDocumentDetailLicensesGrid.ColumnIds.txtActivationKey, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.AssetNumber, AMDocumentDetailLicensesGrid.ColumnIds.txtInventoryNum, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.CostCenter, AMDocumentDetailLicensesGrid.ColumnIds.txtDepartment, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Organization, AMDocumentDetailLicensesGrid.ColumnIds.txtName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Product, AMDocumentDetailLicensesGrid.ColumnIds.FullName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ProductType, AMDocumentDetailLicensesGrid.ColumnIds.txtProductType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // intLicHistId, the first column in the select list, is added as a data column next to
            // the declared visible ones.
            AddDataColumn("intLicHistId");
        }

        public class AMDocumentDetailLicensesGridSelectResponse : SelectCallbackResponse
        {
            public AMDocumentDetailLicensesGridSelectResponse(AMDocumentDetailLicensesGrid grid) : base(grid) { }
            public AMDocumentDetailLicensesGridSelectResponse(CallbackModel model, AMDocumentDetailLicensesGrid grid) : base(model, grid) { }
            protected override void FormatQuery()
            {
                _query = @"
			select intLicHistId,txtLicName, 
							  LicenseCount, 
								   dteDate,
							 dteDateExpire,
							  dteUpgradeTo,
								LK.LicKind,
								LT.LicType,
						  txtActivationKey,
						   txtInventoryNum,
						  LHD.AMDocumentId,
						  N.txtName,
						  txtDepartment,
						  P.FullName,
						  PT.txtProductType
			from tblLicHist LH
            join LicHistDocument LHD on LHD.LicHistId = LH.intLicHistId
                    " + RightsJoin() + @"
					left join LicKind LK on LK.id = LH.LicKindId
					left join LicType LT on LT.id = LH.LicTypeId
					left join tblProduct P on P.intProductId = LH.lintProductId
                    left join vProductType PT on PT.intProductTypeId = P.lintProductTypeId
					left join tblNode N on N.intNodeId = LH.OrganizationNodeId
                    where LHD.AMDocumentId = @amDocumentId";

                _whereParameters.Add("amDocumentId", ((AMDocumentDetailLicensesGrid)_grid).AMDocumentId, DbType.Int32);
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
            }

            /// <summary>
            /// For a non-admin, the inner join keeps only licenses whose organization node appears
            /// in vLicRight_Read for the current person. ISNULL(...,0) on both sides lets a license
            /// with no organization node match a rights row with a null node. Admins get an empty
            /// string and therefore no join, so they see every license linked to the document.
            /// </summary>
            private string RightsJoin()
            {
                if (!PersonPrincipal.CurrentPerson.IsAMAdmin())
                {
                    return "INNER JOIN vLicRight_Read LRR ON ISNULL(LRR.NodeId, 0) = ISNULL(LH.OrganizationNodeId, 0) AND LRR.PersonId = @personId";
                }
                else
                {
                    return "";
                }
            }
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string DefaultSortExpression()
        {
            return "txtLicName";
        }
    }
}
