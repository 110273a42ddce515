/*
 * Builds a grid of the rights entries for one section, identified by iHdSectionId. Each
 * constructor sets the highlight and click flags, stores the section id where one is given,
 * declares the columns and then calls LoadState. When the grid selects data,
 * GetSelectCallbackResponse creates a nested response whose FormatQuery builds SQL. That SQL joins
 * each rights row to its role, person, requester role and tenant, and binds the stored section id
 * as a parameter. CustomViewParameters then sends the member and requester-role cells to the
 * portrait cell view declared for those columns.
 */
namespace Mimerex.WebApp.Models.Sections {
    [Mimerex.WebApp.Infrastructure.Attributes.AccessAuthorize(Roles = "Administrator, SectionAdmin, SettingsManager")]
    public class SectionRightsGrid : Mimerex.WebApp.Models.Grid.WebGrid {
        /// <summary>
        /// The constructors pass the same literal to the base instead of this constant, so the two
        /// must be changed together.
        /// </summary>
        public const string PROFILE_NAME = "Hd\\HdSectionRightsListCtrl";
        public int iHdSectionId {
            get;
            set;
        }
        /// <summary>
        /// Leaves iHdSectionId at 0, so the query matches section id 0 unless the property is set
        /// before a select runs.
        /// </summary>
        public SectionRightsGrid() : base("Hd\\HdSectionRightsListCtrl") {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            // Every constructor declares columns before LoadState, and this order is the same in
            // all three.
            this.DeclareColumns();
            this.LoadState();
        }
        /// <summary>
        /// The section id is assigned before DeclareColumns and LoadState run.
        /// </summary>
        public SectionRightsGrid(int id) : base("Hd\\HdSectionRightsListCtrl") {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            this.iHdSectionId = id;
            this.DeclareColumns();
            this.LoadState();
        }
        public SectionRightsGrid(System.Collections.Generic.Dictionary<string, string> additionalData) : base("Hd\\HdSectionRightsListCtrl") {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            // int.Parse throws if the key is missing or the text is not an integer. For example,
            // "42" gives section 42.
            this.iHdSectionId = int.Parse(additionalData["iHdSectionId"]);
            this.DeclareColumns();
            this.LoadState();
        }
        public override bool EmptyInitialSelect() {
            return true;
        }
        public override string GetInitialProfileValue() {
            return Mimerex.WebApp.Resources.Localization.Hd_HdSectionRightsListCtrl;
        }
        /// <summary>
        /// Uses the same "iHdSectionId" key that the dictionary constructor reads.
        /// </summary>
        public override void OnInitialSelect(Mimerex.WebApp.Models.Grid.Callbacks.SelectCallbackResponse response) {
            response.AdditionalParameters["iHdSectionId"] = this.iHdSectionId.ToString();
        }
        /// <summary>
        /// A null model uses the grid-only base constructor. Otherwise the callback model is passed
        /// on as well.
        /// </summary>
        public override Mimerex.WebApp.Models.Grid.Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Mimerex.WebApp.Models.Grid.Callbacks.CallbackModel model) {
            if (model == null) {
                return new Mimerex.WebApp.Models.Sections.SectionRightsGrid.SectionRightsSelectResponse(this);
            }
            return new Mimerex.WebApp.Models.Sections.SectionRightsGrid.SectionRightsSelectResponse(model, this);
        }
        /// <summary>
        /// Only the two columns declared with PortraitCell.cshtml are handled here, and every other
        /// column falls back to the base. The rowData keys read here must be present in the query
        /// and declared as data columns.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> CustomViewParameters(string dbColumn, System.Collections.Generic.IDictionary<string, object> rowData) {
            if ((dbColumn == "sHdSectionRightsMember")) {
                // The last argument is true only when the row joined a person. Role rows have a
                // null iPersonId because of the left join, so it is false for them.
                return Mimerex.WebApp.Models.Common.PortraitModel.GetPortraitCellData(rowData["iPersonId"], rowData["sHdSectionRightsMember"], rowData["PersonPortraitHash"], new System.Nullable<bool>(false), (rowData["iPersonId"] != null));
            }
            if ((dbColumn == "RequesterRole")) {
                // A requester role has no person id or portrait hash, so only its name is passed.
                return Mimerex.WebApp.Models.Common.PortraitModel.GetPortraitCellData(null, rowData["RequesterRole"], null, new System.Nullable<bool>(false), false);
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }
        public override void DeclareColumns() {
            // The selection checkbox is centered, cannot be filtered and has the permanent flag.
            this.AddCheckboxColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.cCheckBoxSelect, (((Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | 
                        Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter) 
                        | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox)));
            // The visible columns are all sortable and left-aligned. Their ids come from ColumnIds
            // and their values from the aliases and hdsr.* columns in the query.
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.Type, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.Type, System.Data.SqlDbType.NVarChar, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.GroupPerson, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.sHdSectionRightsMember, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            // The Bit columns for the role flags are read from hdsr.* and are not computed in SQL.
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.MainSolver, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.MainSolver, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.ManagerRole, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.Manager, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.Solver, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.Solver, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.Reader, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.Reader, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.ExceptionalSolver, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.ExceptionalSolver, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.RequestsReporter, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.TicketReporter, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.SolverGroup, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.SolverGroup, System.Data.SqlDbType.Bit, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.ForRequestersFromGroup, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.RequesterRole, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            this.AddDbColumn<Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds>(Mimerex.WebApp.Resources.Localization.Tenant, Mimerex.WebApp.Models.Sections.SectionRightsGrid.ColumnIds.Tenant, System.Data.SqlDbType.NVarChar, null, (Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft));
            // These fields are not shown as columns, but their values are kept.
            // CustomViewParameters reads iPersonId and PersonPortraitHash.
            this.AddDataColumn("iHdSectionRightsId", true, null, false);
            this.AddDataColumn("liHdSectionRightsPersonId", false, null, false);
            this.AddDataColumn("liHdSectionRightsRoleId", false, null, false);
            this.AddDataColumn("iPersonId", false, null, false);
            this.AddDataColumn("PersonPortraitHash", false, null, false);
        }
        /// <summary>
        /// Sorts by the computed member alias, which holds a role name or a person name depending
        /// on the row.
        /// </summary>
        public override string DefaultSortExpression() {
            return "sHdSectionRightsMember ASC";
        }
        /// <summary>
        /// Builds the select query and its parameters for a SectionRightsGrid.
        /// </summary>
        public class SectionRightsSelectResponse : Mimerex.WebApp.Models.Grid.Callbacks.SelectCallbackResponse {
            public SectionRightsSelectResponse(Mimerex.WebApp.Models.Sections.SectionRightsGrid grid) : 
                    base(grid) {
            }
            public SectionRightsSelectResponse(Mimerex.WebApp.Models.Grid.Callbacks.CallbackModel model, Mimerex.WebApp.Models.Sections.SectionRightsGrid grid) : 
                    base(model, grid) {
            }
            protected override void FormatQuery() {
                // A row's member is the role name when its role joined, and otherwise the person
                // name. Type is a localized label in the default database culture, inlined as a
                // SQL literal, so single quotes are doubled; for example, O'x becomes O''x. If the
                // resource is missing, ?. yields null and the literal becomes ''. Tenant takes the
                // person's tenant first, then the role's. The dPersonRemoved filter keeps role
                // rows, because an unjoined person leaves that column null, and it drops rows
                // whose person has a removal date.
                this._query = $@"select
hdsr.*,
case when r.iRoleId is null then p.sPerson else r.sRole end as sHdSectionRightsMember,
case when r.iRoleId is null then '{Mimerex.WebApp.Resources.Localization.ResourceManager.GetString("PersonShort", Mimerex.WebApp.Models.Database.tLocale.GetDefaultDbCultureInfo())?.Replace("'", "''")}' else '{Mimerex.WebApp.Resources.Localization.ResourceManager.GetString("Group", Mimerex.WebApp.Models.Database.tLocale.GetDefaultDbCultureInfo())?.Replace("'", "''")}' end  as Type, 
rr.sRole as RequesterRole,
p.iPersonId,
p.PersonPortraitHash,
coalesce(ut.[Name], rt.[Name]) as Tenant
from (tHdSectionRights as hdsr
left join tRole as r on r.iRoleId=hdsr.liHdSectionRightsRoleId) 
left join tPerson as p on p.iPersonId=hdsr.liHdSectionRightsPersonId 
left join tRole as rr on rr.iRoleId=hdsr.RequesterRoleId 
left join AzureAdTenant ut on p.AzureAdTenantId=ut.id
left join AzureAdTenant rt on r.AzureAdTenantId=rt.id
where hdsr.liHdSectionRightsHdSectionId=@sectionId AND p.dPersonRemoved IS NULL";
                // The section id is sent as an Int32 parameter, not inlined. The cast depends on
                // _grid being the SectionRightsGrid given to the constructor.
                this._whereParameters.Add("sectionId", ((Mimerex.WebApp.Models.Sections.SectionRightsGrid)(this._grid)).iHdSectionId, System.Data.DbType.Int32);
            }
        }
        /// <summary>
        /// The numeric values identify the columns passed to AddCheckboxColumn and AddDbColumn.
        /// DeclareColumns does not use Empty, Empty1 or Empty2.
        /// </summary>
        public enum ColumnIds {
            
            Empty = 0,
            
            sHdSectionRightsMember = 1,
            
            MainSolver = 2,
            
            Manager = 3,
            
            Solver = 4,
            
            Empty1 = 5,
            
            Empty2 = 6,
            
            Reader = 7,
            
            ExceptionalSolver = 8,
            
            RequesterRole = 9,
            
            /// <summary>
            /// Used as the id of the selection checkbox column.
            /// </summary>
            cCheckBoxSelect = 10,
            
            Type = 11,
            
            TicketReporter = 12,
            
            SolverGroup = 13,
            
            /// <summary>
            /// Filled from the coalesced person or role tenant name in FormatQuery.
            /// </summary>
            Tenant = 14,
        }
    }
}
