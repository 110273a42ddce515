/*
 * Lists the people who report to one manager, as a selectable grid. The manager id and a
 * direct-only flag come from the constructors and are echoed into the initial select response. The
 * nested response class builds the SQL, bound to those same two values. The grid declares sortable
 * name, login and e-mail columns, hidden data columns and a checkbox column. The person column is
 * drawn through a portrait cell view fed by CustomViewParameters.
 */
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Common;
using Microsoft.AspNetCore.Html;

namespace Mimerex.WebApp.Models
{
    public class TeamManagementGrid : WebGrid
    {
        public enum ColumnIds
        {
            sPerson,
            sPersonLogin,
            sPersonEmail,
            cCheckBoxSelect
        }

        /// <summary>
        /// Hides the base constant with `new`; both constructors pass it to the base class as the
        /// profile name.
        /// </summary>
        public new const string PROFILE_NAME = @"Console\TeamManagementList";

        public int personId;
        public bool showOnlyDirect;
        
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// Parses the values written by OnInitialSelect. A missing key throws KeyNotFoundException,
        /// and text that int.Parse or bool.Parse rejects throws FormatException.
        /// </summary>
        public TeamManagementGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            personId = int.Parse(additionalData["personId"]);
            showOnlyDirect = bool.Parse(additionalData["showOnlyDirect"]);
            ShowViews = false;
            DeclareColumns();
        }
        
        /// <summary>
        /// showOnlyDirect keeps its default of false here, so the query returns indirect reports as
        /// well as direct ones.
        /// </summary>
        public TeamManagementGrid(int personId) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            this.personId = personId;
            ShowViews = false;
            DeclareColumns();
        }

        public override string GetInitialProfileValue()
        {
            // Uses the embedded default state only when LoadDefaultStateFromDefaultProfile returns
            // null.
            string profile = LoadDefaultStateFromDefaultProfile() ?? "#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q><View View=/qTeam/q ViewTemplateId=/q-1/q Filter=/q0/q Selected=/q1/q><Column ColumnId=/q0/q Visible=/q1/q Width=/q100/q SortOrder=/q1/q SortAsc=/q1/q //><Column ColumnId=/q1/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //><Column ColumnId=/q2/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //><Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";
            return profile;
        }
        
        public override void DeclareColumns()
        {
            AddDbColumn(Localization.Person, ColumnIds.sPerson, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft, viewName: @"~/Views/Shared/Grid/Cells/PortraitCell.cshtml");
            AddDbColumn(Localization.sPersonLogin, ColumnIds.sPersonLogin, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Email, ColumnIds.sPersonEmail, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // CustomViewParameters reads iPersonId and PersonPortraitHash from rowData, so these
            // data columns must stay declared.
            AddDataColumn("iPersonId");
            AddDataColumn("IsFromAD", false);
            AddDataColumn("PersonPortraitHash", false);

            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the person column gets portrait data (id, name and hash); all other columns use
            // the base parameters.
            if (dbColumn == "sPerson") {
                return PortraitModel.GetPortraitCellData(rowData["iPersonId"], rowData["sPerson"], rowData["PersonPortraitHash"]);
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override string DefaultSortExpression()
        {
            return "iPersonId ASC";
        }

        /// <summary>
        /// Writes the values as strings under the same keys the dictionary constructor parses.
        /// bool.ToString gives "True" or "False", which bool.Parse accepts.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["personId"] = personId.ToString();
            response.AdditionalParameters["showOnlyDirect"] = showOnlyDirect.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model means the initial select, so the grid-only base constructor is used.
            if (model == null) {
                return new TeamManagementSelectResponse(this);
            }
            return new TeamManagementSelectResponse(model, this);
        }

        public class TeamManagementSelectResponse : SelectCallbackResponse
        {
            public TeamManagementSelectResponse(TeamManagementGrid grid) : base(grid) { }
            public TeamManagementSelectResponse(CallbackModel model, TeamManagementGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // Returns people whose PersonManager rows name @iPersonId as manager, leaving out
                // the manager, removed, hidden and disabled accounts. The login falls back to
                // SamAccountName, and IsFromAD is 1 when an AD guid exists. With @showDirect = 0
                // the final condition is always true; with 1, only rows whose
                // liPersonManagerPersonId equals the manager remain.
                _query = @"SELECT iPersonId, sPerson, ISNULL(sPersonLogin, SamAccountName) sPersonLogin, sPersonEmail
                            , CASE WHEN sPersonAdGuid IS NULL THEN 0 ELSE 1 END IsFromAD, PersonPortraitHash 
                        FROM tPerson 
                        WHERE iPersonId IN (SELECT DISTINCT EmployeePersonId FROM PersonManager WHERE ManagerPersonId = @iPersonId)
                            AND iPersonId != @iPersonId
                            AND dPersonRemoved IS NULL
                            AND bHidden=0
                            AND bPersonAccountDisabled=0
                            AND (@showDirect=0 OR liPersonManagerPersonId = @iPersonId)";

                // The cast relies on the response having been built from a TeamManagementGrid,
                // which both constructors of this class require.
                _whereParameters.Add("iPersonId", ((TeamManagementGrid)_grid).personId, DbType.Int32);
                _whereParameters.Add("showDirect", ((TeamManagementGrid)_grid).showOnlyDirect, DbType.Boolean);
            }
        }
    }
}
