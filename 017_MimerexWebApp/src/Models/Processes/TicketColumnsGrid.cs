/*
 * Lists the columns attached to one process: each row joins TicketTypeColumn to tColumn and shows
 * the column title in a link cell, with a checkbox for selection. The process id comes from the
 * int constructor or from a callback dictionary under processId. OnInitialSelect writes it back
 * under that key, and the query binds it as @ProcessId. CustomViewParameters turns each colname
 * cell into link settings, using the sTable and iColumnId data columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Models.Processes
{
    [AccessAuthorize(Roles = "Administrator,SectionAdmin,SettingsManager")]
    public class TicketColumnsGrid : WebGrid
    {
        public const string PROFILE_NAME = @"Hd\TicketTypeColPP";

        public enum ColumnIds
        {
            colname,
            empty01,

            cCheckBoxSelect
        }

        public int ProcessId { get; private set; }
        public TicketColumnsGrid(int id) : base(PROFILE_NAME)
        {
            ProcessId = id;
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }

        public TicketColumnsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // A missing key or text that is not an integer gives 0; for example "7" gives 7 and
            // "x" gives 0.
            ProcessId = additionalData.ContainsKey("processId") && int.TryParse(additionalData["processId"], out var s) ? s : 0;
            DeclareColumns();
        }
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_TicketColumns_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["processId"] = ProcessId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new TicketColumnsSelectResponse(this);
            }
            return new TicketColumnsSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the colname cell gets link parameters; every other column uses the base
            // behavior.
            if (dbColumn == "colname")
            {
                // The link targets the Index action of CustomItem with the row's iColumnId.
                // showLink is false only when sTable is exactly tHdTicket, compared ordinally and
                // case-sensitively, so a row from any other table, or with a null table, shows the
                // link.
                return new Dictionary<string, object>()
                {
                    {"text", (string)rowData["colname"]},
                    {"url", UrlHelper.DefaultAction("Index", "CustomItem", new { id = (int?)rowData["iColumnId"] })},
                    {"openNewTab", true },
                    {"hiddenLink", true },
                    {"showLink", (string)rowData["sTable"] != "tHdTicket"}
                };
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // colname uses the link cell view, while relid, sTable and iColumnId are data columns
            // that CustomViewParameters reads from rowData.
            AddDbColumn(Localization.Name, ColumnIds.colname, SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/LinkCell.cshtml",
                        flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("relid", true);
            AddDataColumn("sTable");
            AddDataColumn("iColumnId");
        }

        public override string DefaultSortExpression()
        {
            return "colname ASC";
        }

        public class TicketColumnsSelectResponse : SelectCallbackResponse
        {
            public TicketColumnsSelectResponse(TicketColumnsGrid grid) : base(grid) { }

            public TicketColumnsSelectResponse(CallbackModel model, TicketColumnsGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // Rows whose tColumn entry has a non-null Removed value are left out. The relid
                // and colname aliases match the data and display columns declared above.
                this._query = @"
select tt.id as relid, col.iColumnId, col.sTitle as colname, col.sTable
from TicketTypeColumn as tt
join tColumn as col on tt.ColumnId = col.iColumnId
where tt.TicketTypeId = @ProcessId and col.Removed is null";
                _whereParameters.Add("ProcessId", ((TicketColumnsGrid)_grid).ProcessId);
            }
        }
    }
}
