/*
 * Lists the objects linked to one ticket in a grid, with a checkbox, class, name, path, warning,
 * id, creation date and optional health column. The int constructor stores the ticket id and
 * declares the columns. The nested select response builds SQL that joins TicketNode to tblNode and
 * localized class names, filtered by that ticket id and the current user's locale.
 * CustomViewParameters then shapes each row's values for the cell views. The ticket id is written
 * into the response's additional parameters as "ticketId", and the dictionary constructor reads a
 * "ticketId" entry back with Int32.Parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels;

namespace Mimerex.WebApp.Models.Ticket;

public class TicketObjectsGrid : WebGrid
{
    #region Const and enums

    public const string PROFILE_NAME = "WebApp\\TicketObjectsGrid";

    /// <summary>
    /// The same prefix is passed to AddNodesProperties and AddNodePropertiesToQuery, and
    /// CustomViewParameters matches on it, so the three must stay equal for node property columns
    /// to get their value parameters.
    /// </summary>
    private const string COLUMN_PREFIX = "K_";

    /// <summary>
    /// These values are the column ids given to AddCheckboxColumn and AddDbColumn; HealthTooltip is
    /// declared only when configuration management is activated.
    /// </summary>
    public enum ColumnIds
    {
        CheckBoxSelect = 0,
        Class = 1,
        NodeName = 2,
        NodePath = 3,
        RequiredPropertyAlertText = 4,
        HealthTooltip = 5,
        NodeId = 6,
        Created = 7,
    }

    #endregion Const and enums
    public TicketObjectsGrid(int ticketId) : base(PROFILE_NAME)
    {
        TicketId = ticketId;
        AllowHighlight = true;
        AllowClickToUrl = true;

        DeclareColumns();
    }

    /// <summary>
    /// This constructor sets only the profile name: TicketId stays 0 and no columns are declared.
    /// </summary>
    public TicketObjectsGrid(string profileName) : base(profileName)
    {
    }

    /// <summary>
    /// A missing "ticketId" key throws KeyNotFoundException, and a non-numeric value throws
    /// FormatException from Int32.Parse.
    /// </summary>
    public TicketObjectsGrid(Dictionary<string, string> additionalData) : this(Int32.Parse(additionalData["ticketId"]))
    {
    }

    public int TicketId { get; set; }

    public override string GetInitialProfileValue()
    {
        // The localized built-in state string is used only when the default profile yields null.
        var stateString = LoadDefaultStateFromDefaultProfile() ?? Localization.TicketObjects_StateString;
        return stateString;
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // The ticket id is stored as a string under "ticketId", the same key the dictionary
        // constructor parses.
        response.AdditionalParameters["ticketId"] = TicketId.ToString();
    }

    /// <summary>
    /// Without a callback model the response is built from the grid alone; otherwise the model's
    /// request is passed along too.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new TicketObjectsSelectResponse(this);
        }

        return new TicketObjectsSelectResponse(model, this);
    }

    public class TicketObjectsSelectResponse : SelectCallbackResponse
    {
        public TicketObjectsSelectResponse(TicketObjectsGrid grid) : base(grid)
        {
        }

        public TicketObjectsSelectResponse(CallbackModel model, TicketObjectsGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // The CASE has no ELSE, so RequiredPropertyAlertText is NULL unless the node is both
            // flagged and active. The health select columns use the vnh and nhsl aliases, which
            // exist only through the matching joins below; both fragments test the same flag, so
            // they are included together or not at all. "Removed is null" leaves out objects whose
            // link to the ticket has been removed.
            _query = @$"select tn.id, tn.NodeId, cl.LocalizedText as Class, n.txtName as NodeName, n.txtPath as NodePath, n.lintIconId, n.Created,
                    CASE 
	                    WHEN n.RequiredPropertyAlert = 1 AND n.IsActive = 1 THEN 
	                    (SELECT String FROM StringLoc WHERE StringId = 100 AND LocaleId = @localeId)
                    END as RequiredPropertyAlertText
                    {(ActivationHelper.IsConfigurationManagementActivated
                        ? @",
						vnh.NodeHealthStatusId HealthId,
						nhsl.Description HealthTooltip"
                        : "")}
                    from TicketNode tn
                    join tblNode n on n.intNodeId = tn.NodeId
                    join vClassLoc cl on cl.lintClassId = n.lintClassId and ClassLocaleId = @localeId
                    {(ActivationHelper.IsConfigurationManagementActivated
                        ? @"
						left join vNodeHealth vnh on vnh.NodeId = tn.NodeId
						left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId"
                        : "")}
                    where Removed is null and TicketId = @ticketId";

            // Ticket id and locale are bound as parameters rather than written into the SQL text;
            // the ticket id is read from the owning grid.
            _whereParameters.Add("ticketId", ((TicketObjectsGrid)_grid).TicketId, DbType.Int32);
            _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);


            // Adds the node property columns to the query under the same prefix that
            // DeclareColumns uses for them.
            AddNodePropertiesToQuery(COLUMN_PREFIX, false);
        }
    }

    public override void DeclareColumns()
    {
        AddCheckboxColumn<ColumnIds>(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

        AddDbColumn<ColumnIds>(Localization.Type, ColumnIds.Class, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.NodeName, ColumnIds.NodeName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.NodePath2, ColumnIds.NodePath, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.Warning, ColumnIds.RequiredPropertyAlertText, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.NodeId, ColumnIds.NodeId, SqlDbType.Int, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Localization.Created, ColumnIds.Created, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        // The health column is declared only when the query also selects HealthTooltip, because
        // the flag is checked the same way in both places.
        if (ActivationHelper.IsConfigurationManagementActivated)
        {
            AddDbColumn<ColumnIds>(Localization.ObjectHealth, ColumnIds.HealthTooltip, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        }

        // These row values are read later by CustomViewParameters: NodeId for the name link,
        // lintIconId for the class icon and HealthId for the health icon.
        AddDataColumn("id", true);
        AddDataColumn("NodeId");
        AddDataColumn("lintIconId");
        if (ActivationHelper.IsConfigurationManagementActivated)
        {
            AddDataColumn("HealthId");
        }
        AddNodesProperties(COLUMN_PREFIX, false);
    }

    public override string DefaultSortExpression()
    {
        return "NodeName DESC";
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        if (dbColumn == "NodeName")
        {
            return new Dictionary<string, object>
            {
                { "text", (string)rowData["NodeName"] },
                { "url", UrlHelper.DefaultAction("Index", "Object", new { id = (int)rowData["NodeId"] }) },
            };
        }
        if (dbColumn == "Class")
        {
            var customViewParameters = new Dictionary<string, object>();
            customViewParameters.Add("text", rowData["Class"]);

            // The icon URL is added only when a class text exists; lintIconId is cast to int?, so
            // a null icon id does not throw.
            if (rowData["Class"] != null)
            {
                customViewParameters.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], width = CacheParams.ObjectIcons.Value }));
            }
            customViewParameters.Add("isGrayedOut", false);

            return customViewParameters;
        }
        // Node property columns get their raw value with no time formatting; the names tested
        // below do not start with "K_", so this check does not hide them.
        if (dbColumn.StartsWith(COLUMN_PREFIX))
        {
            return new Dictionary<string, object>
            {
                { "value", rowData[dbColumn] },
                { "formatWithoutTime", null }
            };
        }

        if (dbColumn == "RequiredPropertyAlertText")
        {
            var dict = new Dictionary<string, object>();
            var icons = new List<Tuple<string, string, string>>();
            // A null or empty text still adds one all-null entry, so the cell always gets exactly
            // one icon tuple; each tuple holds icon name, CSS class and tooltip.
            if (!string.IsNullOrEmpty((string)rowData["RequiredPropertyAlertText"]))
            {
                icons.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", Localization.RequiredPropertyAlertWarning));
            }
            else
            {
                icons.Add(new Tuple<string, string, string>(null, null, null));
            }

            dict.Add("showText", true);
            dict.Add("icons", icons);

            return dict;
        }
        else if (dbColumn == "HealthTooltip")
        {
            var dict = new Dictionary<string, object>();
            var icons = new List<Tuple<string, string, string>>();
            var value = (string)rowData["HealthTooltip"];
            // The icon is built only when both the tooltip text and the health id are present;
            // otherwise the same all-null placeholder is used.
            var healthId = (int?)rowData["HealthId"];
            if (!string.IsNullOrEmpty(value) && healthId.HasValue)
            {
                var healthVM = new ObjectHealthViewModel(healthId.Value, value);
                icons.Add(new Tuple<string, string, string>(healthVM.IconClass, "", healthVM.Tooltip));
            }
            else
            {
                icons.Add(new Tuple<string, string, string>(null, null, null));
            }

            dict.Add("showText", true);
            dict.Add("icons", icons);
            return dict;
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }
}
