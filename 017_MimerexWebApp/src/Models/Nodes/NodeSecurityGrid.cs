/*
 * Lists the node-right rows of tblUserNodeRight that belong to one person or one role. The
 * constructor taking ids sets them, declares the columns and loads the grid state. The dictionary
 * constructor rebuilds the ids from callback data and declares the columns without calling
 * LoadState. OnInitialSelect writes the ids under the same keys that the dictionary constructor
 * reads. NodeSecuritySelectResponse builds the filtered SQL from those ids, and
 * CustomViewParameters shapes the cell data for the kind, user and group columns.
 */
namespace Mimerex.WebApp.Models.Nodes
{
    using System.Collections.Generic;
    using System.Data;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models.Common;
    using Mimerex.WebApp.Models.Grid;
    using Mimerex.WebApp.Models.Grid.Callbacks;
    using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
    using Mimerex.WebApp.Resources;

    /// <summary>
    /// Třída Gridu pro Security uzlů.
    /// </summary>
    public class NodeSecurityGrid : WebGrid
    {
        /// <summary>
        /// Profile name that both constructors pass to the WebGrid base.
        /// </summary>
        public const string PROFILE_NAME = "Hd\\Node_NodeSecurity";

        #region Property

        /// <summary>
        /// Person ID uzlu
        /// </summary>
        public int PersonId { get; private set; }

        /// <summary>
        /// Role ID uzlu
        /// </summary>
        public int RoleId { get; private set; }

        #endregion

        #region Contructors

        /// <summary>
        /// Instanciuje grid
        /// </summary>
        public NodeSecurityGrid(int personId, int roleId)
            : base(PROFILE_NAME)
        {
            // The ids are assigned before DeclareColumns and LoadState, and FormatQuery later
            // reads them to pick the SQL filter.
            PersonId = personId;
            RoleId = roleId;

            #region Nastavení vlastností Gridu

            this.AllowHighlight = true;
            this.AllowClickToUrl = true; 

            #endregion

            #region Deklarace sloupců

            DeclareColumns(); 

            #endregion

            #region Natažení profilu Gridu

            // LoadState is called only after the columns are declared, and only in this
            // constructor.
            LoadState(); 

            #endregion
        }

        public NodeSecurityGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            int parsedInt = 0;

            // A missing key or a non-numeric value gives 0. For example, {"personId":"12"} with no
            // roleId gives PersonId 12 and RoleId 0. parsedInt is shared by both lines, but
            // TryParse assigns it before the conditional reads it.
            PersonId = additionalData.ContainsKey("personId") && int.TryParse(additionalData["personId"], out parsedInt) ? parsedInt : 0;
            RoleId = additionalData.ContainsKey("roleId") && int.TryParse(additionalData["roleId"], out parsedInt) ? parsedInt : 0;

            DeclareColumns();
        }

        #endregion

        #region Methods

        #region Override metody

        /// <summary>
        /// Jaké sloupce budou použity pro natahování dat z databáze
        /// </summary>
        public enum ColumnIds : int
        {
            #region Sloupce s rozlišovacím názvem toho k čemu slouží (musí zde být pro funkčnost WebGridBase)
            /// <summary>
            /// Druh uzlu
            /// </summary>
            NodeKind,

            /// <summary>
            /// Název uzlu
            /// </summary>
            Name,

            /// <summary>
            /// Rekurzivně
            /// </summary>
            bolRecursive,

            /// <summary>
            /// Zobrazovat podřízené uzly
            /// </summary>
            KindNodes,

            /// <summary>
            /// Číst
            /// </summary>
            bolRead,

            /// <summary>
            /// Zapisovat
            /// </summary>
            bolWrite,

            /// <summary>
            /// Přeřadit
            /// </summary>
            bolMove,

            /// <summary>
            /// Smazat
            /// </summary>
            bolDelete,

            /// <summary>
            /// Vytvářet podřízené uzly
            /// </summary>
            CreateObj,

            /// <summary>
            /// Uživatel
            /// </summary>
            User,

            /// <summary>
            /// Skupina
            /// </summary>
            Group,
            #endregion

            /// <summary>
            /// Selej checkbox
            /// </summary>
            cCheckBoxSelect,

            /// <summary>
            /// Filled by COALESCE over the user's tenant name and then the role's tenant name, so a
            /// person right shows the person's tenant and a role right shows the role's tenant.
            /// </summary>
            Tenant,
        } 

        #region Configuration

        /// <summary>
        /// Deklarace sloupců pomocí metody v zedení
        /// </summary>
        public override void DeclareColumns()
        {
            #region Checkbox s výběrem akce    

            // The selection checkbox column has no filter and is centred, and it is declared
            // before the database columns.
            AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            #endregion

            #region DB Column
            // The NodeKind cell is drawn by AssetKindCell.cshtml from the text and icon data built
            // in the NodeKind branch of CustomViewParameters.
            AddDbColumn(Localization.NodeKind, ColumnIds.NodeKind, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml",
 EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.NodeName, ColumnIds.Name, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // The bolRecursive, bolRead, bolWrite, bolMove, bolDelete and CreateObj columns are
            // declared as Bit and take their values straight from the matching tblUserNodeRight
            // fields selected through R.*.
            AddDbColumn(Localization.IncludingSubordinateNodes, ColumnIds.bolRecursive, SqlDbType.Bit,
                    null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.KindNodes, ColumnIds.KindNodes, SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.ReadRight, ColumnIds.bolRead, SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.EditRight, ColumnIds.bolWrite, SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.MoveRight, ColumnIds.bolMove, SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.DeleteRight, ColumnIds.bolDelete, SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.CreateNodesRight, ColumnIds.CreateObj, SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // The User and Group columns share PortraitCell.cshtml, but CustomViewParameters
            // supplies different portrait data to each of them.
            AddDbColumn(Localization.User, ColumnIds.User, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // nejsou filtry

            AddDbColumn(Localization.Group, ColumnIds.Group, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // nejsou filtry

            AddDbColumn(Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            #endregion

            #region Data Column
            // intUserNodeRightId is marked as the row key. Of the other data columns,
            // CustomViewParameters reads liPersonId, lintIconId and PersonPortraitHash.
            AddDataColumn("intUserNodeRightId", key: true);

            AddDataColumn("lintNodeId");

            AddDataColumn("liPersonId");

            AddDataColumn("liRoleId"); AddDataColumn("lintIconId");
            AddDataColumn("PersonPortraitHash");
            #endregion

        }
        #endregion

        #region Skládání SQL dotazů
        #region SELECTOVÉ dotazy

        /// <summary>
        /// Query pro select dat z databáze
        /// </summary>
        public class NodeSecuritySelectResponse : SelectCallbackResponse
        {
            public NodeSecuritySelectResponse(NodeSecurityGrid grid) : base(grid) { }
            public NodeSecuritySelectResponse(CallbackModel model, NodeSecurityGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The casts rely on _grid being the NodeSecurityGrid passed to the constructor.
                int personId = ((NodeSecurityGrid)_grid).PersonId;
                int roleId = ((NodeSecurityGrid)_grid).RoleId;

                // When PersonId is positive the query filters on liPersonId; otherwise it filters
                // on liRoleId. For example, PersonId 5 and RoleId 9 list only person 5's rights,
                // and both ids at 0 give liRoleId = 0. All joins are LEFT JOINs, so a right whose
                // person, role, node, class or tenant is missing still appears, with NULL in those
                // columns.
                _query =
                string.Format(@"
SELECT 
	R.*,
	N.txtName	AS Name,
	N.txtClass	AS NodeKind,
    N.lintIconId,
	U.sPerson as [User],
    U.PersonPortraitHash as PersonPortraitHash,
	C.txtClass as KindNodes,
	RO.sRole AS	[Group],
    COALESCE(ut.Name, rt.Name) as Tenant
FROM tblUserNodeRight AS R
	LEFT JOIN tPerson AS U ON R.liPersonId=U.iPersonId
    LEFT JOIN tRole AS RO ON RO.iRoleId=R.liRoleId
	LEFT JOIN vNodeClass AS N ON R.lintNodeId=N.intNodeId
	LEFT JOIN vClass AS C ON R.lintClassId=C.intClassId
    LEFT JOIN AzureAdTenant ut on ut.id = U.AzureAdTenantId
    LEFT JOIN AzureAdTenant rt on rt.id = RO.AzureAdTenantId
where {0}
",personId > 0 ? "liPersonId = @PersonId" : "liRoleId = @RoleId");

                // Both parameters are added whichever one the WHERE clause uses.
                _whereParameters.Add("PersonId", personId);
                _whereParameters.Add("RoleId", roleId);
            } 
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region Read-only properties

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Node_NodeSecurity_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // These keys match the ones the dictionary constructor parses, so the person or role
            // id can be rebuilt from the callback data.
            response.AdditionalParameters["personId"] = PersonId.ToString();
            response.AdditionalParameters["roleId"] = RoleId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // Without a callback model, the response is built from the grid alone.
            if (model == null)
            {
                return new NodeSecuritySelectResponse(this);
            }

            return new NodeSecuritySelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "NodeKind")
            {
                Dictionary<string, object> cellData = new Dictionary<string, object>();

                // The text is added even when it is null, but the icon URL only when the kind is
                // set. The (int?) cast lets a null icon id through, and the v parameter carries
                // CacheParams.ObjectIcons.Value.
                cellData.Add("text", rowData["NodeKind"]);

                if (rowData["NodeKind"] != null)
                {
                    cellData.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], v = CacheParams.ObjectIcons.Value }));
                }

                cellData.Add("isGrayedOut", false);
                return cellData;
            }
            else if (dbColumn == "Group")
            {
                // Role portraits get no id or hash and differ from user portraits in the last
                // flag. User portraits pass liPersonId and PersonPortraitHash.
                return PortraitModel.GetPortraitCellData(null, rowData["Group"], null, false, false);
            }
            else if (dbColumn == "User")
            {
                return PortraitModel.GetPortraitCellData(rowData["liPersonId"], rowData["User"], rowData["PersonPortraitHash"], false, true);
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override string DefaultSortExpression()
        {
            // Rows are sorted by node kind ascending by default.
            return "NodeKind ASC";
        }
        #endregion
    }
}
