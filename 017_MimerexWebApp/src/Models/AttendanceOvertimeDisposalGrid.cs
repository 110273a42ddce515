/*
 * Lists a person's overtime disposals that have not been removed, showing hours, date, notes and
 * the name of whoever created each one, newest first. The parameterless constructor only declares
 * columns, so the caller must set PersonId and CanAddOvertimeDisposal afterwards. The dictionary
 * constructor denies access with 403 Forbidden unless the current user may see the person's
 * disposals. OnInitialSelect stores both values under the keys that constructor reads. The nested
 * select response reads PersonId from the grid to filter its query.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models
{
    public class AttendanceOvertimeDisposalGrid : WebGrid
    {
        public const string ProfileName = "Console\\AttendanceOvertimeDisposalList";
        /// <summary>
        /// Stays 0 after the parameterless constructor until a caller sets it.
        /// </summary>
        public int PersonId;
        /// <summary>
        /// In the dictionary constructor this flag is parsed from the dictionary rather than
        /// recomputed.
        /// </summary>
        public bool CanAddOvertimeDisposal;

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// The permission check runs after PersonId is parsed and before anything else.
        /// Constructing AttendanceOvertimeDisposal for that check also builds a second grid, loads
        /// its state and runs the cached add-permission query.
        /// </summary>
        public AttendanceOvertimeDisposalGrid(Dictionary<string, string> additionalData)
            : base(ProfileName)
        {
            PersonId = int.Parse(additionalData["PersonId"]);
            if (!new AttendanceOvertimeDisposal(PersonId).CanSeeOvertimeDisposal())
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Localization.AccessDenied);
            CanAddOvertimeDisposal = bool.Parse(additionalData["CanAddOvertimeDisposal"]);
            AllowHighlight = true;
            ShowViews = false;
            DeclareColumns();
        }

        public AttendanceOvertimeDisposalGrid()
            : base(ProfileName)
        {
            AllowHighlight = true;
            ShowViews = false;
            DeclareColumns();
        }

        /// <summary>
        /// Uses the stored default profile state when there is one; otherwise uses the fixed state
        /// string.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            var initialState = LoadDefaultStateFromDefaultProfile();

            if (initialState == null)
                return
                    "#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q><View View=/qProplacene prescasy/q ViewTemplateId=/q-1/q Filter=/q0/q Selected=/q1/q><Column ColumnId=/q0/q Visible=/q1/q Width=/q130/q SortOrder=/q-1/q //><Column ColumnId=/q1/q Visible=/q1/q Width=/q133/q SortOrder=/q1/q SortAsc=/q0/q //><Column ColumnId=/q2/q Visible=/q1/q Width=/q485/q SortOrder=/q-1/q //><Column ColumnId=/q3/q Visible=/q1/q Width=/q159/q SortOrder=/q-1/q //><Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";

            return initialState;
        }

        public override void DeclareColumns()
        {
            // The four visible sortable columns are declared first, then the checkbox and the
            // hidden id and PersonId data columns.
            AddColumn(Localization.NumberOfHours, "Hours", SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Localization.Date, "Date", SqlDbType.DateTime, "Grid/Cells/DateTimeCell", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddColumn(Localization.Notes, "Notes", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Localization.InsertedBy, "sPerson", SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddCheckboxColumn();
            AddDataColumn("id");
            AddDataColumn("PersonId");
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the Date column gets extra parameters, the "d" short date format and the raw
            // value; every other column uses the base parameters.
            if (dbColumn == "Date")
            {
                var result = new Dictionary<string, object>
                {
                    ["formatDate"] = "d",
                    ["value"] = rowData["Date"]
                };
                return result;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override string DefaultSortExpression()
        {
            // Newest disposals come first unless the user sorts otherwise.
            return "Date DESC";
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["PersonId"] = PersonId.ToString();
            response.AdditionalParameters["CanAddOvertimeDisposal"] = CanAddOvertimeDisposal.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null callback model selects the constructor that takes only the grid.
            if (model == null)
                return new AttendanceOvertimeDisposalSelectResponse(this);

            return new AttendanceOvertimeDisposalSelectResponse(model, this);
        }

        #region Inner classes
        public class AttendanceOvertimeDisposalSelectResponse : SelectCallbackResponse
        {
            public AttendanceOvertimeDisposalSelectResponse(AttendanceOvertimeDisposalGrid grid)
                : base(grid) { }

            public AttendanceOvertimeDisposalSelectResponse(CallbackModel model, AttendanceOvertimeDisposalGrid grid)
                : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The inner join drops any disposal whose creator has no tPerson row. RemovedDate
                // IS NULL hides the records that AttendanceOvertimeDispose.Remove has marked as
                // removed.
                _query = @"
                    SELECT 
                        wod.id,
                        wod.PersonId,
        	            tp.sPerson,
        	            wod.Hours, 
        	            wod.Date,
        	            wod.Notes
                    FROM 
        	            WorkOvertimeDisposal wod
        	            JOIN tPerson tp on wod.CreatedByPersonId = tp.iPersonId
                    WHERE wod.PersonId = @personId AND wod.RemovedDate IS NULL";
                _whereParameters.Add("personId", ((AttendanceOvertimeDisposalGrid)_grid).PersonId, DbType.Int32);
            }
        }
        #endregion Inner classes
    }
}
