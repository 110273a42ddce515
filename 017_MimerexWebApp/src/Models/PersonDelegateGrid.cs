/*
 * Shows in a web grid the people whose delegate is the current user, with their out-of-office
 * state and dates. PersonDelegateGrid declares the columns, sort and default layout.
 * GetSelectCallbackResponse hands data loading to PersonDelegateResponse, whose FormatQuery
 * selects non-removed persons linked to the current person id. When cells are rendered,
 * CustomViewParameters turns each row's values into the parameters for the portrait and
 * out-of-office cell views.
 */
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Data;
using Mimerex.WebApp.Models.Common;

namespace Mimerex.WebApp.Models
{
    public class PersonDelegateGrid : WebGrid
    {
        public const string ProfileName = "Console\\PersonDelegateList";

        public override bool CountTotalItems => true;

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public PersonDelegateGrid(Dictionary<string, string> additionalData) : base(ProfileName)
        {
            AllowHighlight = true;
            ShowViews = false;

            DeclareColumns();
        }

        public PersonDelegateGrid() : base(ProfileName)
        {
            AllowHighlight = true;
            ShowViews = false;

            DeclareColumns();
        }

        public override string GetInitialProfileValue()
        {
            // Uses the default profile's stored state if there is one. Otherwise it falls back to
            // the inline encoded state: one selected view with columns 0 to 2 visible, each 100
            // wide and unsorted (SortOrder -1).
            var initialState = LoadDefaultStateFromDefaultProfile()
                               ?? "#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q>" +
                                  "<View View=/qKoho zastupuji/q ViewTemplateId=/q-1/q Filter=/q0/q Selected=/q1/q>" +
                                      "<Column ColumnId=/q0/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //>" +
                                      "<Column ColumnId=/q1/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //>" +
                                      "<Column ColumnId=/q2/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //>" +
                                      "<Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";

            return (initialState);
        }

        public override void DeclareColumns()
        {
            // Rendered through the portrait partial view, which gets its data from
            // CustomViewParameters and not from this column alone.
            AddColumn(Localization.Person, "sPerson", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddColumn(Localization.IsOutOfOffice, "IsOutOfOffice", SqlDbType.Int, "~/Views/Shared/Grid/Cells/OutOfOfficeCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // The date columns pass no cell view, so CustomViewParameters leaves them to the base
            // handling.
            AddColumn(Localization.OutOfOfficeSince, "OutOfOfficeSince", SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddColumn(Localization.OutOfOfficeUntil, "OutOfOfficeUntil", SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);

            // These data columns are not shown. iPersonId and PersonPortraitHash are selected so
            // the portrait cell can be built from them in CustomViewParameters; iPersonId is the
            // row's key.
            AddCheckboxColumn();
            AddDataColumn("iPersonId", true);
            AddDataColumn("PersonPortraitHash");
        }

        public override string DefaultSortExpression()
        {
            // Must name a column the query selects; here the person name, ascending.
            return "sPerson ASC";
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // The out-of-office cell gets only its own value, under the same key as the column.
            if (dbColumn == "IsOutOfOffice")
            {
                return new Dictionary<string, object>
                       {
                           { "IsOutOfOffice", rowData["IsOutOfOffice"] }
                       };
            }

            if (dbColumn == "sPerson")
            {
                // Builds the portrait cell from the row's id, name and portrait hash. These keys
                // are present only because the query selects them and DeclareColumns registers the
                // hidden data columns. Removing either breaks this lookup.
                return PortraitModel.GetPortraitCellData(rowData["iPersonId"], rowData["sPerson"],  rowData["PersonPortraitHash"], false, true);
            }


            // Everything else, the two date columns included, uses the base parameters.
            return base.CustomViewParameters(dbColumn, rowData);
        }


        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model is null)
            {
                // With no callback model the response is built from the grid alone; otherwise the
                // model's request data is passed along too.
                return new PersonDelegateResponse(this);
            }

            return new PersonDelegateResponse(model, this);
        }
    }

    public class PersonDelegateResponse : SelectCallbackResponse
    {
        public PersonDelegateResponse(PersonDelegateGrid grid) : base(grid)
        {
        }

        public PersonDelegateResponse(CallbackModel model, PersonDelegateGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // Returns only rows whose delegate is the current person and drops soft-deleted
            // persons (dPersonRemoved set). Its column list must cover every column and data
            // column declared on the grid.
            _query = @"
SELECT 
    iPersonId, 
    sPerson, 
    OutOfOfficeSince,
    IsOutOfOffice,
    OutOfOfficeUntil,
    PersonPortraitHash
FROM tPerson
WHERE liPersonDelegatePersonId = @currentUserId
AND dPersonRemoved IS NULL";

            // The current person id is bound as an Int32 parameter, not written into the SQL text.
            _whereParameters.Add("currentUserId", PersonPrincipal.CurrentPersonId, DbType.Int32);
        }
    }

}
