/*
 * Lists every Sccm connection in an admin grid, joined to its kind name. The query has no filter
 * parameters, and the default sort is by id ascending. The hidden SccmConnectionKindId column
 * feeds RowClass, which gives rows of kind id 1 an extra CSS class. The dictionary constructor
 * ignores its argument and only runs the default setup.
 */
using System.CodeDom.Compiler;
using System.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Admin.SettingsAM
{
    public class SccmConnectionsGrid : WebGrid
    {
        public const string PROFILE_NAME = "Admin\\SccmConnectionsList";

        public override bool CountTotalItems => true;

        public enum ColumnIds
        {
            CheckBoxSelect,
            ConnectionKind,
            ConnectionString,
            Url,
            Username,
        }

        public SccmConnectionsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        public SccmConnectionsGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_SccmConnections_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new SccmConnectionSelectResponse(this);
            }
            else
            {
                return new SccmConnectionSelectResponse(model, this);
            }
        }

        public override string RowClass(IDictionary<string, object> rowData)
        {
            string retVal = "";
            // The value is unboxed straight to int, so the row data must contain this column. That
            // is why it is added as a data column below.
            var sccmConnectionId = (int)rowData["SccmConnectionKindId"];

            // Only kind id 1 gets the "grid-ticket-closed " class, and every other kind gets an
            // empty string.
            if (sccmConnectionId == 1)
            {
                retVal += "grid-ticket-closed ";
            }

            return retVal;
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter |
                                                     EGridListHeaderDataFlag.gccfAlignCenter |
                                                     EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // ConnectionKind is filled from the CK.Name alias in the query, not from a column of
            // SccmConnection.
            AddDbColumn(Localization.ConnectionKind, ColumnIds.ConnectionKind, System.Data.SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ConnectionString, ColumnIds.ConnectionString, System.Data.SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Url, ColumnIds.Url, System.Data.SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Username, ColumnIds.Username, System.Data.SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDataColumn("id", true);
            AddDataColumn("SccmConnectionKindId");
        }

        public override string DefaultSortExpression()
        {
            return "id ASC";
        }

        public class SccmConnectionSelectResponse : SelectCallbackResponse
        {
            public SccmConnectionSelectResponse(SccmConnectionsGrid grid) : base(grid) { }
            public SccmConnectionSelectResponse(CallbackModel model, SccmConnectionsGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The inner join leaves out connections whose SccmConnectionKindId has no
                // SccmConnectionKind row.
                _query = @"
                select 
                    C.id, 
                    CK.Name as ConnectionKind, 
                    C.ConnectionString, 
                    C.Url, 
                    C.Username, 
                    C.SccmConnectionKindId
                from SccmConnection C
                join SccmConnectionKind CK on C.SccmConnectionKindId = CK.id";
            }
        }
    }
}
