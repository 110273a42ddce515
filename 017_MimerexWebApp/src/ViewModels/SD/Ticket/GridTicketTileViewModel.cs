using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.TagHelpers.Badges;

namespace Mimerex.WebApp.ViewModels.SD.Ticket;

/// <summary>
/// Tile model for one row of the ticket list, built from a raw column dictionary keyed by database
/// column names.
/// </summary>
public class GridTicketTileViewModel
{
    // Raw ticket data
    public IDictionary<string, object> Data { get; set; }

    // Basic ticket information
    public string TicketName { get; set; }
    public string ServiceName { get; set; }
    public int TicketId { get; set; }
    public int SectionIconId { get; set; }
    public string SectionColor { get; set; }
    public int TicketStatusOrder { get; set; }
    public bool IsSlaPaused { get; set; }
    public bool IsApprovalStatus { get; set; }
    public string TicketStatusName { get; set; }
    public string RowClass { get; set; }
    public bool IsTicketResolved { get; set; }
    public string TicketTagColor { get; set; }
    public string TicketTag { get; set; }
    public string MessageTag { get; set; }
    public string TicketAlert { get; set; }
    public string TicketAlertClass { get; set; }

    // Priority properties
    public PriorityOrder PriorityOrder { get; set; }
    public string Priority { get; set; }
    public bool HasPriority { get; set; }

    public bool IsUserTicketSolverOrInSolverTeam { get; set; }

    // Date information
    public DateTime LastActivity { get; set; }

    // User information
    public PortraitModel RequesterPortrait { get; set; }
    public PortraitModel SolverPortrait { get; set; }
    public PortraitModel SolverGroupPortrait { get; set; }

    // Additional colum values to display in tile
    public List<TileValuesModel> Properties { get; set; }

    // Used to hide detailed tiles from agent when setting switched to false
    public bool ShowDetailedTiles { get; set; }

    // Constructor
    public GridTicketTileViewModel(IDictionary<string, object> ticketData, List<Column> selectableColumns, string rowClass)
    {
        // Any missing key, null cast or unparsable date while reading the row is rethrown as an
        // ArgumentException wrapping the original error.
        try
        {
            // Kept as the full row until the end of the constructor, because GetColor and
            // GetAlertClass read from Data while it still holds every fetched column.
            Data = ticketData;

            // Basic ticket information
            TicketId = (int)Data["iHdTicketId"];
            MessageTag = Data["sHdTicketMessageTag"]?.ToString();
            TicketName = Data["sHdTicket"]?.ToString();
            TicketTagColor = Data["TicketTagTypeColor"]?.ToString();
            TicketTag = Data["TicketTagTypeName"]?.ToString();
            // A null value casts to a null int?, so a missing flag means false rather than an
            // exception.
            IsUserTicketSolverOrInSolverTeam = (int?)Data["TicketSolverOrSectionOperatorManagerSolver"] == 1;
            TicketAlert = Data["TicketAlert"]?.ToString();
            // Must run after Data is assigned; reads TicketAlertSeverityId from it.
            TicketAlertClass = GetAlertClass();
            SectionIconId = (int)Data["SectionIconId"];
            SectionColor = GetColor();
            // No null-conditional here, so a null service name throws and the whole tile fails.
            ServiceName = Data["sHdTicketHdSection"].ToString();
            TicketStatusOrder = (int)Data["TicketStatusOrder"];
            IsSlaPaused = (bool)Data["IsSlaPaused"];
            IsApprovalStatus = (bool)Data["IsInApprovalStatus"];
            TicketStatusName = Data["TicketState"]?.ToString();
            HasPriority = (bool)Data["HasPriority"];

            // Date information
            LastActivity = DateTime.Parse(Data["dHdTicketLastAct"]?.ToString());

            // Priority information
            if (HasPriority)
            {
                // Read only when HasPriority is true; otherwise PriorityOrder keeps its default
                // and Priority stays null.
                PriorityOrder = (PriorityOrder)Convert.ToInt32(Data["PriorityOrder"]);
                Priority = Data["Priority"]?.ToString();
            }

            // User information
            var requesterPersonHasPortrait = Data["PersonPortraitHash"] != null;
            // A missing person id becomes 0 instead of throwing.
            var requesterPersonId = (int?)Data["liHdTicketUserPersonId"] ?? 0;
            var requesterFullName = Data["sHdTicketUser"]?.ToString();
            var solverPersonHasPortrait = Data["SolverPortraitHash"] != null;
            var solverPersonId = (int?)Data["liHdTicketSolverPersonId"] ?? 0;
            var solverFullName = Data["sHdTicketSolverPerson"]?.ToString();
            var solverGroupName = Data["SolverGroup"]?.ToString();

            // Asigning portraits
            RequesterPortrait = new PortraitModel(requesterFullName, requesterPersonHasPortrait, requesterPersonId, PortraitModel.PortraitSizeEnum.Size20){ TooltipLabel = Localization.Requester, TooltipValue = requesterFullName};
            SolverPortrait = new PortraitModel(solverFullName, solverPersonHasPortrait, solverPersonId, PortraitModel.PortraitSizeEnum.Size20){ TooltipLabel = Localization.Solver, TooltipValue = solverFullName ?? Localization.NotAssigned};
            // The group has no portrait image and no person id, so it is built with 0 and false.
            SolverGroupPortrait = new PortraitModel(solverGroupName, false, 0, PortraitModel.PortraitSizeEnum.Size20, null, null, null, false){ TooltipLabel = Localization.SolverGroup, TooltipValue = solverGroupName};
            
            // CSS class for the tile row
            RowClass = rowClass;

            // Properties
            Properties = LoadProperties(Data, selectableColumns);

            // Show detailed tiles?
            ShowDetailedTiles = CurrentUserSettings.TicketsDetailedTiles.Value;

            // Remove info columns that are not rendered in the client, that way they are not displayed on page but we can still use them in the tile generation
            Data = FilterOutNoClientRenderColumns(Data, selectableColumns);

        }
        catch (Exception e)
        {
            // The message is null, so callers see the default ArgumentException text and the cause
            // lies in InnerException.
            throw new ArgumentException(innerException: e, message: null);
        }
    }

    /// <summary>
    /// Loads additional columns as custom attribute/value pairs for tile display. 
    /// </summary>
    /// <param name="ticketData">Ticket data dictionary containing all column values</param>
    /// <param name="selectableColumns">Columns selected by agent for ticket list display</param>
    /// <returns>List of custom attribute/value pairs for tile properties</returns>
    private List<TileValuesModel> LoadProperties(IDictionary<string, object> ticketData, List<Column> selectableColumns)
    {
        // Properties collection
        var properties = new List<TileValuesModel>();

        // Process only header columns
        foreach (var header in selectableColumns)
        {
            // Skip hidden columns or columns not relevant to this tile
            if (!header.Definition.Display || header.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode) || header.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfName))
                continue;
            
            // Column value
            var value = ticketData[header.Definition.DisplayDbColumn]?.ToString();

            // Convert ticket data value based on the column type
            if (string.IsNullOrEmpty(value)) value = "-";
            else if (header.Definition.DbType == System.Data.DbType.DateTime) value = PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(Convert.ToDateTime(ticketData[header.Definition.DisplayDbColumn]), "g");
            else if (header.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat)) value = value.ToHoursAndMinutesFormat();

            // Create tile property
            var property = new TileValuesModel(
                header.Definition.Caption, 
                value, 
                "sHdTicketHdSection".Equals(header.Definition.DisplayDbColumn)
            );

            // Output order follows selectableColumns; an empty value shows as "-", and only the
            // service column gets the third flag set to true.
            properties.Add(property);
        }

        return properties;
    }

    /// <summary>
    /// Gets the tile color including the '#' prefix based on tile type
    /// </summary>
    /// <returns>Hex color string with '#' prefix, or "white" for non-default tile types</returns>
    private string GetColor()
    {
        // Tile type other than default is rendered white
        bool isCustomTileType = (int)Data["TileType"] != (int)API.Common.Model.Enums.EHdTicketTileType.EHdtttDefault;
        // Non-default tile types ignore TileColor entirely.
        if (isCustomTileType) return "white";

        // Default tile type uses the stored tile color
        return "#" + ((int?)Data["TileColor"]).GetTileColorHexaString(); ;
    }

    /// <summary>
    /// Gets the alert css class based on alert severity
    /// </summary>
    /// <returns>CSS class for alert icon display</returns>
    private string GetAlertClass()
    {
        // Assign class based on ticket alert severity
        switch (Data["TicketAlertSeverityId"])
        {
            // High importance
            case (int)API.Common.Model.Enums.EHdTicketAlertSeverity.HdTicketAlertSeverityHigh:
                // Severity ids are matched against boxed ints, so a value stored as another
                // numeric type falls to the default case.
                return "alert-icon-high icon-ic_fluent_warning_20_filled";

            // Medium importance
            case (int)API.Common.Model.Enums.EHdTicketAlertSeverity.HdTicketAlertSeverityMedium:
                return "alert-icon-medium icon-ic_fluent_warning_20_filled";

            // Low importance
            case (int)API.Common.Model.Enums.EHdTicketAlertSeverity.HdTicketAlertSeverityLow:
                return "alert-icon-low icon-ic_fluent_warning_20_regular";

            // No alert to display
            default:
                // Empty string means no alert icon is rendered.
                return string.Empty;
        }
    }

    /// <summary>
    /// Removes info columns from ticket data that are marked with gccfAlwaysFetchNoClientRender flag
    /// </summary>
    /// <param name="ticketData">Original ticket data dictionary</param>
    /// <param name="selectableColumns">Columns selected by agent for ticket list display</param>
    /// <returns>Filtered ticket data dictionary</returns>
    private static IDictionary<string, object> FilterOutNoClientRenderColumns(IDictionary<string, object> ticketData, List<Column> selectableColumns)
    {
        // Only selectable columns carrying the flag are removed; other keys stay as they are.
        var columnsToFilter = selectableColumns
            .Where(c => c.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender))
            .Select(c => c.Definition.DisplayDbColumn);

        // Removing from a new dictionary leaves the caller's ticketData unchanged; Remove ignores
        // keys that are missing.
        var dataCopy = new Dictionary<string, object>(ticketData);
        foreach (var columnName in columnsToFilter)
        {
            dataCopy.Remove(columnName);
        }

        return dataCopy;
    }
}
