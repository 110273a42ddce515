/*
 * Lists sections in a configurable web grid. The grid declares its visible, hidden and custom
 * columns, and a nested select response builds the SQL that loads them. Construction declares the
 * columns before loading saved state, and an optional showRemoved entry then decides whether
 * removed sections are included. The SQL unions ordinary sections with shortcut sections, which
 * take most settings from their target section. ReplaceQueryMarks adds the custom-column join only
 * when such a column is visible, and CustomViewParameters turns raw row values such as tile
 * colors, icon ids and the ticket type into the parameters the cell views receive.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Models.Sections;

/// <summary>
/// Grid of sections. Its column names, the hidden data columns and the aliases in FormatQuery's
/// SELECT list must stay in step, because cells and row logic read rowData by those names.
/// </summary>
public class SectionsGrid : WebGrid
{
  /// <summary>
  /// Passed to the base constructor as the grid's profile name; the doubled backslash is the C#
  /// escape for one backslash.
  /// </summary>
  public const string PROFILE_NAME = "Hd\\HdSectionListCtrl";
  /// <summary>
  /// Member names double as rowData keys and SQL column aliases, as the KnowledgeSharepointFolders
  /// lookup shows by indexing rowData with ToString(). Renaming a member therefore also requires
  /// renaming the matching alias in the query.
  /// </summary>
  public enum ColumnIds
  {
    sIcon,
    sHdSection,
    nHdSectionOrder,
    mHdSectionDesc,
    bHdSectionFolder,
    sHdSectionEmail,
    sHdSectionMessageTagPrefix,
    sHdSectionMessageTagSuffix,
    TicketType,
    sHdSectionApprovalSchema,
    sHdSectionShort,
    sHdSectionPhone,
    sHdSectionImageFile,
    sHdSectionImapServer,
    ImapPort,
    bHdSectionImapSsl,
    sHdSectionMailboxLogin,
    bHdSectionMessageReadOnlyUnread,
    bHdSectionMessageMarkRead,
    sHdSectionMessageFolder,
    bHdSectionMessageRemove,
    NewTicketFormColumns,
    sHdSectionNewHdTicketUrl,
    sHdSectionUserShowFields,
    nHdSectionUserReopenDays,
    nHdSectionAutoCloseDays,
    bHdSectionHdTicketUserRead,
    sHdSectionHdTicketCustomWorkflowUrl,
    sLocale,
    DefaultTimeZone,
    EffectiveShowInServiceCatalog,
    LicenceType,
    PersonCount,
    ForceUseSolverLicense,
    Keywords,
    DefaultTemplateName,
    TargetSectionName,
    IconName,
    cCheckBoxSelect,
    EwsServerName,
    EwsClientId,
    EwsTenantId,
    UserManagerCanReadTickets,
    GuestCanSeeTickets,
    UseFeedback,
    CustomFeedbackUrl,
    SlaRightsSectionName,
    CustomJavascript,
    KnowledgeSharepointFolders
  }

  public override bool CountTotalItems => true;

  /// <summary>
  /// DeclareColumns runs before LoadState, so the full column set, including the feature-dependent
  /// columns, already exists when state is loaded.
  /// </summary>
  public SectionsGrid() : base(PROFILE_NAME)
  {
    AllowHighlight = true;
    AllowClickToUrl = true;
    DeclareColumns();
    LoadState();
  }

  /// <summary>
  /// The parameterless constructor runs first, so a showRemoved value passed here is assigned after
  /// columns and saved state are loaded and is the last value set during construction.
  /// </summary>
  public SectionsGrid(Dictionary<string, string> additionalData) : this()
  {
    if (additionalData.ContainsKey("showRemoved"))
    {
      // Only the key's presence is checked. bool.Parse accepts "true" or "false" in any letter
      // case with surrounding whitespace; any other text, including an empty value, throws
      // FormatException, and a null value throws ArgumentNullException.
      ShowRemoved = bool.Parse(additionalData["showRemoved"]);
    }
  }

  public override bool EmptyInitialSelect()
  {
    return true;
  }

  /// <summary>
  /// Returns the localized resource text rather than the PROFILE_NAME path.
  /// </summary>
  public override string GetInitialProfileValue()
  {
    return Localization.Hd_HdSectionListCtrl;
  }

  public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
  {
    // A null model selects the constructor that takes only the grid. Both overloads receive this
    // grid, which FormatQuery later casts back to SectionsGrid.
    return model is null ? new SectionsSelectResponse(this) : new SectionsSelectResponse(model, this);
  }

  /// <summary>
  /// Removed sections, which the query returns only when showRemoved is on, get the closed-ticket
  /// style class, and active sections get an empty string. The trailing space lets more classes be
  /// appended.
  /// </summary>
  public override string RowClass(IDictionary<string, object?> rowData)
  {
    string cssClass = "";

    if (rowData["dHdSectionRemoved"] != null)
    {
      cssClass += "grid-ticket-closed ";
    }

    return cssClass;
  }

  /// <summary>
  /// Receives a column name and the row's data dictionary. The first four blocks rewrite rowData in
  /// place whatever the column. Once a value has become a "#..." string or an icon URL,
  /// int.TryParse fails on it, so later calls for the same row leave it unchanged. The
  /// column-specific blocks below read these rewritten values, so they must stay after the
  /// conversions.
  /// </summary>
  public override Dictionary<string, object?>? CustomViewParameters(string dbColumn, IDictionary<string, object?> rowData)
  {
    if (rowData["TileColor"] != null)
    {
      // A stored color integer c becomes "#" followed by GetTileColorHexaString(c); a null or
      // non-numeric value is left as it is.
      if (int.TryParse(rowData["TileColor"]?.ToString(), out int tileColor))
      {
        rowData["TileColor"] = "#" + StringExtensions.GetTileColorHexaString(tileColor);
      }
    }

    if (rowData["LibraryIconId"] != null)
    {
      // The icon id becomes a URL to the Section controller's Icon action. The v parameter carries
      // CacheParams.SectionIcons.Value, so the URL changes whenever that value changes.
      if (int.TryParse(rowData["LibraryIconId"]?.ToString(), out int tile))
      {
        rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = tile, v = CacheParams.SectionIcons.Value });
      }
    }

    // Applies the same two conversions to the SLA rights section's tile, which the query reads
    // from the SS join and the SlaRightsSectionName cell uses.
    if (rowData["TileColorInherit"] != null)
    {
      if (int.TryParse(rowData["TileColorInherit"]?.ToString(), out var tileColorInherit))
      {
        rowData["TileColorInherit"] = "#" + StringExtensions.GetTileColorHexaString(tileColorInherit);
      }
    }

    if (rowData["LibraryIconIdInherit"] != null)
    {
      if (int.TryParse(rowData["LibraryIconIdInherit"]?.ToString(), out int tileInherit))
      {
        rowData["LibraryIconIdInherit"] = UrlHelper.DefaultAction("Icon", "Section", new { id = tileInherit, v = CacheParams.SectionIcons.Value });
      }
    }

    // The query joins the JSON array values into one comma-separated string, and here that string
    // is URL-decoded for StringCell.
    if (dbColumn == ColumnIds.KnowledgeSharepointFolders.ToString())
    {
      var map = new Dictionary<string, object?>();
      var folders = rowData[ColumnIds.KnowledgeSharepointFolders.ToString()]?.ToString();
      // Example: a JSON value ["A","B"] arrives from SQL as " A, B", because STUFF removes only
      // the first comma and leaves the space. A null value gives null from ToString?, UrlDecode
      // returns null for null, and the cell receives an empty string.
      map.Add("value", WebUtility.UrlDecode(folders) ?? string.Empty);
      return map;
    }

    // The string casts rely on the conversions above, since a boxed int would throw
    // InvalidCastException, while a null casts to null. TargetSectionName is NULL in the ordinary
    // branch of the query and holds the target's name in the shortcut branch, so only shortcut
    // rows are marked isShortcut. A null TileType falls back to 1.
    if (dbColumn == "sHdSection")
    {
      var map = new Dictionary<string, object?>();
      var section = new SectionTile
      {
        tile = (string)rowData["LibraryIconId"],
        color = (string)rowData["TileColor"],
        isShortcut = !string.IsNullOrEmpty((string)rowData["TargetSectionName"]),
        isRemoved = rowData["dHdSectionRemoved"] != null,
        tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : 1,
        name = (string)rowData["sHdSection"]
      };
      map.Add("section", section);
      return map;
    }

    // This cell gets a tile only when the query returned a name, which happens only when
    // SlaRightsSectionId differs from the section's own id. The '' case falls through to the base
    // implementation.
    if (dbColumn == "SlaRightsSectionName" && ((string)rowData["SlaRightsSectionName"]) != "")
    {
      var map = new Dictionary<string, object?>();
      // Built from the Inherit values converted above; isShortcut depends on whether the SLA
      // rights section itself has a target section.
      var section = new SectionTile
      {
        tile = (string)rowData["LibraryIconIdInherit"],
        color = (string)rowData["TileColorInherit"],
        isShortcut = rowData["TargetHdSectionIdInherit"] != null,
        isRemoved = true,
        tileType = rowData["TileTypeInherit"] != null ? (int)rowData["TileTypeInherit"] : 1,
        name = (string)rowData["SlaRightsSectionName"]
      };
      map.Add("section", section);
      return map;
    }

    // Feeds LinkCell: the text is the ticket type name, and the url points to the Process
    // controller's Index action for TicketTypeId, opened in a new tab. The int? cast accepts a
    // null id.
    if (dbColumn == "TicketType")
    {
      return new Dictionary<string, object?>
      {
        { "text", (string)rowData["TicketType"] },
        { "url", UrlHelper.DefaultAction("Index", "Process", new { id = (int?)rowData["TicketTypeId"] }) },
        { "openNewTab", true},
        { "hiddenLink", true },
      };
    }

    // Any other column, including SlaRightsSectionName when its value is empty, gets the base
    // parameters.
    return base.CustomViewParameters(dbColumn, rowData);
  }

  /// <summary>
  /// Declares the checkbox column, then the visible database columns with localized headers,
  /// optional cell templates and flags, then the hidden data columns and the custom columns. Every
  /// visible database column is sortable and left-aligned, and a null template argument leaves the
  /// cell rendering to the base grid. Each declared name matches an alias in FormatQuery's SELECT,
  /// and three groups depend on runtime switches, so the visible set can differ between
  /// installations.
  /// </summary>
  public override void DeclareColumns()
  {
    // The selection checkbox cannot be filtered, is centered and is flagged as permanent.
    AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter |
      ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter |
      ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

    // Rendered by SectionCell, which receives the "section" tile that CustomViewParameters builds
    // for this column.
    AddDbColumn(Localization.Service, ColumnIds.sHdSection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml",
        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.OrderInTree, ColumnIds.nHdSectionOrder, SqlDbType.Float, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Description, ColumnIds.mHdSectionDesc, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Folder, ColumnIds.bHdSectionFolder, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Email, ColumnIds.sHdSectionEmail, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Prefix, ColumnIds.sHdSectionMessageTagPrefix, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Sufix, ColumnIds.sHdSectionMessageTagSuffix, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    // Rendered by LinkCell from the text and url parameters that CustomViewParameters builds for
    // TicketType.
    AddDbColumn(Localization.Process, ColumnIds.TicketType, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml"
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ServiceName, ColumnIds.sHdSectionShort, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Phone, ColumnIds.sHdSectionPhone, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ImapServer, ColumnIds.sHdSectionImapServer, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ImapPort, ColumnIds.ImapPort, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ImapSSL, ColumnIds.bHdSectionImapSsl, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.UserNameForReadingMessages, ColumnIds.sHdSectionMailboxLogin, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ReadOnlyUnreadMessages, ColumnIds.bHdSectionMessageReadOnlyUnread, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.MarkReadMessages, ColumnIds.bHdSectionMessageMarkRead, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.MoveReadMessagesTo, ColumnIds.sHdSectionMessageFolder, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.RemoveReadMessages, ColumnIds.bHdSectionMessageRemove, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    // Filled by a correlated subquery. Group 0 holds the section's configured NewTicketFormColumn
    // titles in their Order. When none are configured, the sHdTicket, '@Description' and
    // '@Attachments' columns form groups 0, 1 and 2. Group 4 holds the required columns of the
    // transition forms for the ticket type's states with TicketStateBehaviorId 1, minus a fixed
    // exclusion list and columns already configured. Titles are joined with ", ", sorted by group
    // then Order.
    AddDbColumn(Localization.OptionalFieldsNewRequest, ColumnIds.NewTicketFormColumns, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.CustomFormURL, ColumnIds.sHdSectionNewHdTicketUrl, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.OptionalUserFields, ColumnIds.sHdSectionUserShowFields, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ReopenIntervalDays, ColumnIds.nHdSectionUserReopenDays, SqlDbType.Float, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.UserSeeTickets, ColumnIds.bHdSectionHdTicketUserRead, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.UserManagerCanReadTickets, ColumnIds.UserManagerCanReadTickets, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.GuestCanSeeTickets, ColumnIds.GuestCanSeeTickets, SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.CustomWorkflowUrl, ColumnIds.sHdSectionHdTicketCustomWorkflowUrl, SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    // From here the type argument is written as System.Data.SqlDbType, the same enum used above.
    AddDbColumn(Localization.coLang, ColumnIds.sLocale, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.TimeZone, ColumnIds.DefaultTimeZone, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ShowInServiceCatalogue, ColumnIds.EffectiveShowInServiceCatalog, System.Data.SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    // LicenceType and PersonCount come from the user licence view when it has a row for the
    // section and otherwise from the solver licence view.
    AddDbColumn(Localization.DrawsLicense, ColumnIds.LicenceType, System.Data.SqlDbType.Int, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.DrawsLicenseNumber, ColumnIds.PersonCount, System.Data.SqlDbType.Int, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.RequireSolverLicence, ColumnIds.ForceUseSolverLicense, System.Data.SqlDbType.Bit, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.Keywords, ColumnIds.Keywords, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.DefaultTemplate, ColumnIds.DefaultTemplateName, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.SectionShortcutTargetSection, ColumnIds.TargetSectionName, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.IconName, ColumnIds.IconName, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ExchangeServer, ColumnIds.EwsServerName, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.ApplicationClientId, ColumnIds.EwsClientId, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    AddDbColumn(Localization.TenantId, ColumnIds.EwsTenantId, System.Data.SqlDbType.NVarChar, null
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    // Added only when this database property is enabled; CustomViewParameters prepares the
    // displayed value.
    if (DbProperty.KnowledgeBase_Sharepoint_Enabled)
    {
      AddDbColumn(Localization.KnowledgesFoldersFromSharePoint, ColumnIds.KnowledgeSharepointFolders, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml"
        , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
    }

    // Uses SectionCell like the section name column, but CustomViewParameters supplies a tile only
    // when the name is non-empty.
    AddDbColumn(Localization.SlaRightsSectionName, ColumnIds.SlaRightsSectionName, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml"
      , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

    // Shown when either activation flag is set. The bit is 1 when the section's
    // FormScriptExtension row has a non-null Javascript value.
    if (ActivationHelper.IsSdCustomAppsActivated || ActivationHelper.IsSDAdvancedWorkflowActivated)
    {
      AddDbColumn(Localization.Javascript, ColumnIds.CustomJavascript, System.Data.SqlDbType.Bit, null
        , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
    }

    // Both feedback columns depend on the same activation flag.
    if (ActivationHelper.IsSdFeedbackActivated)
    {
      AddDbColumn(Localization.UseFeedbackColumn, ColumnIds.UseFeedback, System.Data.SqlDbType.Bit, null
        , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
      AddDbColumn(Localization.FeedbackURL, ColumnIds.CustomFeedbackUrl, System.Data.SqlDbType.NVarChar, null
        , ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
    }

    // Hidden data columns are loaded for each row without being shown, and RowClass and
    // CustomViewParameters read them. iHdSectionId is the only one passed true as the second
    // argument.
    AddDataColumn("iHdSectionId", true);
    AddDataColumn("LibraryIconId");
    AddDataColumn("dHdSectionRemoved");
    AddDataColumn("TileColor");
    AddDataColumn("TileType");
    AddDataColumn("TargetSectionName");
    AddDataColumn("TargetHdSectionId");
    AddDataColumn("HomePage");
    AddDataColumn("TileColorInherit");
    AddDataColumn("TileTypeInherit");
    AddDataColumn("TargetHdSectionIdInherit");
    AddDataColumn("LibraryIconIdInherit");
    AddDataColumn("SlaRightsSectionName");
    AddDataColumn("TicketTypeId");

    // Custom columns come from tHdSectionCust under PrefixSection. When one is visible,
    // ReplaceQueryMarks adds the CSECTION join that makes them available to the query.
    AddCustomColumns("tHdSectionCust", PrefixSection);
  }

  /// <summary>
  /// The initial sort is by section name ascending, which is a column of both query branches.
  /// </summary>
  public override string DefaultSortExpression()
  {
    return "sHdSection ASC";
  }

  /// <summary>
  /// Replace covers every occurrence of the placeholder, so both UNION branches get the same join
  /// or none. The join is added only when a PrefixSection custom column is visible in ActiveView.
  /// Because it is an inner join, sections without a tHdSectionCust row drop out while it is
  /// present.
  /// </summary>
  public string ReplaceQueryMarks(string orig)
  {
    return orig.Replace("[$tSectionCust_CSECTION_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixSection) ? "JOIN tHdSectionCust CSECTION ON S.iHdSectionId = CSECTION.liHdSectionId" : "");
  }

  /// <summary>
  /// Supplies this grid's SQL and parameters to the base select callback; it only overrides
  /// FormatQuery.
  /// </summary>
  public class SectionsSelectResponse : SelectCallbackResponse
  {
    public SectionsSelectResponse(SectionsGrid grid) : base(grid)
    {
    }

    public SectionsSelectResponse(CallbackModel model, SectionsGrid grid) : base(model, grid)
    {
    }

    /// <summary>
    /// Builds _query in three ordered steps. string.Format inserts SelectCustomColumns() at both
    /// {0} markers, ReplaceQueryMarks then resolves the join placeholder in the formatted text, and
    /// the three parameters that both branches use are added. Because the SQL is a format string,
    /// any literal brace added to it must be doubled.
    /// </summary>
    protected override void FormatQuery()
    {
      // The first SELECT returns ordinary sections, those with a null TargetHdSectionId, with
      // their own settings. The second returns shortcut sections, limited by the inner join to
      // Target; they take mail, IMAP, ticket type, language and licence settings from the target
      // but keep their own name, order, removal date, tile, icon, keywords and template. UNION ALL
      // requires both lists to have the same columns in the same order. Inner joins to the catalog
      // view, TicketType and SS drop sections without a match.
      _query = string.Format(@"SELECT 
        S.iHdSectionId,
		S.sHdSection,
		S.sHdSectionShort,
		S.mHdSectionDesc,
		S.nHdSectionOrder,
		S.liHdSectionParentHdSectionId,
		S.sHdSectionEmail,
		S.sHdSectionMessageTagPrefix,
		S.sHdSectionMessageTagSuffix,
		S.bHdSectionDefault,
		S.sHdSectionPhone,
		S.sHdSectionImapServer,
		S.sHdSectionUserShowFields,
		S.nHdSectionUserReopenDays,
		S.bHdSectionMessageRemove,
		S.sHdSectionMailboxLogin,
		S.sHdSectionMailboxPassword,
		S.bHdSectionHdTicketUserRead,
		S.UserManagerCanReadTickets,
		S.GuestCanSeeTickets,
		S.bHdSectionFolder,
		S.sHdSectionNewHdTicketUrl,
		S.sHdSectionHdTicketCustomWorkflowUrl,
		S.dHdSectionRemoved,
		S.bHdSectionMessageReadOnlyUnread,
		S.bHdSectionMessageMarkRead,
		S.sHdSectionMessageFolder,
		S.bHdSectionImapSsl,
		S.TicketTypeId,
		S.ImapPort,
		S.UseFeedback,
		S.CustomFeedbackUrl,
		S.TileColor,
		S.TileType,
		S.DefaultLanguageId,
		CASE 
            WHEN S.DefaultTimeZone IS NULL 
                THEN (SELECT String FROM StringLoc WHERE StringId = 1 AND LocaleId = @localeId) + ' (' + (SELECT sPropertyValue FROM tProperty WHERE sProperty='DefaultTimeZone') + ')'
            ELSE S.DefaultTimeZone
        END as DefaultTimeZone,
        S.CreateNewFollowingRequest,
		S.CreateNewFollowingRequestToSection,
		S.ShowInServiceCatalog,
		S.ForceUseSolverLicense,
		S.Keywords,
        S.TicketNameTemplate,
		S.DefaultTicketTemplateId,
		S.TargetHdSectionId,
		IconName = ISNULL(S.IconName, (SELECT L.Name FROM LibraryIcon L WHERE L.Id = S.LibraryIconId)),
		S.LibraryIconId,
        S.HomePage,
        S.EwsServerName,
        S.EwsClientId,
        S.EwsTenantId,
        KnowledgeSharepointFolders =
        (
            SELECT STUFF
            (
                (
                    SELECT ', ' + [value]
                    FROM OPENJSON(S.KnowledgeSharepointFolders)
                    FOR XML PATH('')
                ), 1, 1, ''
            )
        ),
        NewTicketFormColumns = (select stuff((
            select ', ' + col.sTitle
            from (
		        select C.iColumnId, C.sTitle, 0 as ord, TC.[Order]
		        from NewTicketFormColumn TC
		        join tColumn C on TC.ColumnId = C.iColumnId
		        where TC.SectionId = S.iHdSectionId
		        union
		        select iColumnId, sTitle, 0 as ord, 0
		        from tColumn
		        where sTable = 'tHdTicket' and sColumn in ('sHdTicket') and not exists (select 1 from NewTicketFormColumn where SectionId=S.iHdSectionId)
		        union all
		        select iColumnId, sTitle, 1 as ord, 0
		        from tColumn
		        where sTable = 'tHdTicket' and sColumn = '@Description'
		        and not exists (select * from NewTicketFormColumn where SectionId = S.iHdSectionId)
		        union all
		        select iColumnId, sTitle, 2 as ord, 0
		        from tColumn
		        where sTable = 'tHdTicket' and sColumn = '@Attachments'
		        and not exists (select * from NewTicketFormColumn where SectionId = S.iHdSectionId)
		        union all
		        select C.iColumnId, C.sTitle, 4 as ord, C.nOrder as [Order]
		        from TicketTypeColumn as TTC
		        join tColumn as C on C.iColumnId = TTC.ColumnId
		        join TicketState TS on TS.TicketTypeId = S.TicketTypeId and TS.TicketStateBehaviorId = 1
		        where TTC.TicketTypeId = S.TicketTypeId and C.Removed is null and TS.Removed IS NULL
		        and C.sColumn not in ('InternalTarget', 'sHdTicketGroup', 'Impact', 'Urgency', 'iHdTicketSolverOrder')
		        and C.iColumnId in (select ColumnId from TicketStatusTransitionFormColumn where StatusId = TS.id and [Required] = 1)
		        and not exists (select * from NewTicketFormColumn where SectionId = S.iHdSectionId and ColumnId = C.iColumnId)
		        ) col
		        order by ord, [Order]
            for xml path('')
        ), 1, 1, '')),
		SE.EffectiveShowInServiceCatalog,
		S.sHdSection as sHdSectionIcon,
        CASE 
            WHEN S.DefaultLanguageId IS NULL
                THEN (SELECT String FROM StringLoc WHERE StringId = 1 AND LocaleId = @localeId) + ' (' + (SELECT sLocale FROM tLocale WHERE iLocaleId = @defaultLanguageId) + ')'
            ELSE L.sLocale
        END as sLocale,
		NULL as TargetSectionName,
		DefaultTemplate.Name as DefaultTemplateName,
        Type.TicketType,
		COALESCE(CSECUSERLIC.LicenceType, CSECSOLVERLIC.LicenceType) LicenceType,
		COALESCE(CSECUSERLIC.PersonCount, CSECSOLVERLIC.PersonCount) PersonCount,
        SS.LibraryIconId AS LibraryIconIdInherit, SS.TileColor AS TileColorInherit, SS.TargetHdSectionId AS TargetHdSectionIdInherit, SS.TileType AS TileTypeInherit,
        case when S.SlaRightsSectionId != S.iHdSectionId then SS.sHdSection else '' end AS SlaRightsSectionName,
        CASE WHEN Javascript IS NOT NULL THEN CAST (1 AS BIT) ELSE CAST (0 AS BIT) END AS CustomJavascript
        {0}
		FROM tHdSection as S
			JOIN vHdSectionEffectiveShowInServiceCatalog SE ON SE.iHdSectionId = S.iHdSectionId
			JOIN TicketType Type ON Type.id = S.TicketTypeId
            JOIN tHdSection as SS ON SS.iHdSectionId = S.SlaRightsSectionId
            [$tSectionCust_CSECTION_join$]
			LEFT JOIN TicketTemplate DefaultTemplate ON S.DefaultTicketTemplateId = DefaultTemplate.id
		    LEFT JOIN tLocale L ON L.iLocaleId = S.DefaultLanguageId
            LEFT JOIN vSectionUserLicence CSECUSERLIC ON S.iHdSectionId = CSECUSERLIC.SectionId
            LEFT JOIN vSectionSolverLicence CSECSOLVERLIC ON S.iHdSectionId = CSECSOLVERLIC.SectionId
            LEFT JOIN FormScriptExtension FSE on S.iHdSectionId = FSE.SectionId
WHERE S.TargetHdSectionId IS NULL AND (S.dHdSectionRemoved IS NULL OR @showRemoved = 1)

UNION ALL

SELECT	S.iHdSectionId,
		S.sHdSection,
		S.sHdSectionShort,
		S.mHdSectionDesc,
		S.nHdSectionOrder,
		S.liHdSectionParentHdSectionId,
		Target.sHdSectionEmail,
		Target.sHdSectionMessageTagPrefix,
		Target.sHdSectionMessageTagSuffix,
		S.bHdSectionDefault,
		Target.sHdSectionPhone,
		Target.sHdSectionImapServer,
		Target.sHdSectionUserShowFields,
		Target.nHdSectionUserReopenDays,
		Target.bHdSectionMessageRemove,
		Target.sHdSectionMailboxLogin,
		Target.sHdSectionMailboxPassword,
		Target.bHdSectionHdTicketUserRead,
		Target.UserManagerCanReadTickets,
		Target.GuestCanSeeTickets,
		CAST (0 AS BIT) bHdSectionFolder,
		Target.sHdSectionNewHdTicketUrl,
		Target.sHdSectionHdTicketCustomWorkflowUrl,
		S.dHdSectionRemoved,
		Target.bHdSectionMessageReadOnlyUnread,
		Target.bHdSectionMessageMarkRead,
		Target.sHdSectionMessageFolder,
		Target.bHdSectionImapSsl,
		Target.TicketTypeId,
		Target.ImapPort,
		Target.UseFeedback,
		Target.CustomFeedbackUrl,
		S.TileColor,
		S.TileType,
		Target.DefaultLanguageId,
		CASE 
            WHEN Target.DefaultTimeZone IS NULL 
                THEN (SELECT String FROM StringLoc WHERE StringId = 1 AND LocaleId = @localeId) + ' (' + (SELECT sPropertyValue FROM tProperty WHERE sProperty='DefaultTimeZone') + ')'
            ELSE Target.DefaultTimeZone
        END as DefaultTimeZone,
		Target.CreateNewFollowingRequest,
		Target.CreateNewFollowingRequestToSection,
		S.ShowInServiceCatalog,
		Target.ForceUseSolverLicense,
		S.Keywords,
		S.TicketNameTemplate,
		S.DefaultTicketTemplateId,
		S.TargetHdSectionId,
		IconName = ISNULL(S.IconName, (SELECT L.Name FROM LibraryIcon L WHERE L.Id = S.LibraryIconId)),
		S.LibraryIconId,
        S.HomePage,
        Target.EwsServerName,
        Target.EwsClientId,
        Target.EwsTenantId,
        KnowledgeSharepointFolders =
        (
            SELECT STUFF
            (
                (
                    SELECT ', ' + [value]
                    FROM OPENJSON(S.KnowledgeSharepointFolders)
                    FOR XML PATH('')
                ), 1, 1, ''
            )
        ),
        NewTicketFormColumns = (select stuff((
            select ', ' + col.sTitle
            from (
		        select C.iColumnId, C.sTitle, 0 as ord, TC.[Order]
		        from NewTicketFormColumn TC
		        join tColumn C on TC.ColumnId = C.iColumnId
		        where TC.SectionId = Target.iHdSectionId
		        union
		        select iColumnId, sTitle, 0 as ord, 0
		        from tColumn
		        where sTable = 'tHdTicket' and sColumn in ('sHdTicket') and not exists(select 1 from NewTicketFormColumn where SectionId=S.iHdSectionId)
		        union all
		        select iColumnId, sTitle, 1 as ord, 0
		        from tColumn
		        where sTable = 'tHdTicket' and sColumn = '@Description'
		        and not exists (select * from NewTicketFormColumn where SectionId = Target.iHdSectionId)
		        union all
		        select iColumnId, sTitle, 2 as ord, 0
		        from tColumn
		        where sTable = 'tHdTicket' and sColumn = '@Attachments'
		        and not exists (select * from NewTicketFormColumn where SectionId = Target.iHdSectionId)
		        union all
		        select C.iColumnId, C.sTitle, 4 as ord, C.nOrder as [Order]
		        from TicketTypeColumn as TTC
		        join tColumn as C on C.iColumnId = TTC.ColumnId
		        join TicketState TS on TS.TicketTypeId = Target.TicketTypeId and TS.TicketStateBehaviorId = 1 and TS.Removed IS NULL
		        where TTC.TicketTypeId = Target.TicketTypeId and C.Removed is null
		        and C.sColumn not in ('InternalTarget', 'sHdTicketGroup', 'Impact', 'Urgency', 'iHdTicketSolverOrder')
		        and C.iColumnId in (select ColumnId from TicketStatusTransitionFormColumn where StatusId = TS.id and [Required] = 1)
		        and not exists (select * from NewTicketFormColumn where SectionId = S.iHdSectionId and ColumnId = C.iColumnId)
		        ) col
		        order by ord, [Order]
            for xml path('')
        ), 1, 1, '')),
		SE.EffectiveShowInServiceCatalog,
		S.sHdSection as sHdSectionIcon,
        CASE 
            WHEN Target.DefaultLanguageId IS NULL 
                THEN (SELECT String FROM StringLoc WHERE StringId = 1 AND LocaleId = @localeId) + ' (' + (SELECT sLocale FROM tLocale WHERE iLocaleId = @defaultLanguageId) + ')'
            ELSE L.sLocale
        END as sLocale,
		Target.sHdSection as TargetSectionName,
		DefaultTemplate.Name as DefaultTemplateName,
        Type.TicketType, 
		COALESCE(CSECUSERLIC.LicenceType, CSECSOLVERLIC.LicenceType) LicenceType,
		COALESCE(CSECUSERLIC.PersonCount, CSECSOLVERLIC.PersonCount) PersonCount,
        SS.LibraryIconId AS LibraryIconIdInherit, SS.TileColor AS TileColorInherit, SS.TargetHdSectionId AS TargetHdSectionIdInherit, SS.TileType AS TileTypeInherit,
        case when S.SlaRightsSectionId != S.iHdSectionId then SS.sHdSection else '' end AS SlaRightsSectionName,
        CASE WHEN Javascript IS NOT NULL THEN CAST (1 AS BIT) ELSE CAST (0 AS BIT) END AS CustomJavascript
        {0}
		FROM tHdSection as S 
			JOIN vHdSectionEffectiveShowInServiceCatalog SE ON SE.iHdSectionId = S.iHdSectionId 
			JOIN tHdSection Target ON S.TargetHdSectionId = Target.iHdSectionId 
			JOIN TicketType Type ON Type.id=Target.TicketTypeId 
            JOIN tHdSection as SS ON SS.iHdSectionId = S.SlaRightsSectionId
            [$tSectionCust_CSECTION_join$]
			LEFT JOIN TicketTemplate DefaultTemplate ON S.DefaultTicketTemplateId = DefaultTemplate.id 
            LEFT JOIN tLocale L ON L.iLocaleId = Target.DefaultLanguageId
            LEFT JOIN vSectionUserLicence CSECUSERLIC ON Target.iHdSectionId = CSECUSERLIC.SectionId
            LEFT JOIN vSectionSolverLicence CSECSOLVERLIC ON Target.iHdSectionId = CSECSOLVERLIC.SectionId
            LEFT JOIN FormScriptExtension FSE on S.iHdSectionId = FSE.SectionId
        WHERE S.dHdSectionRemoved IS NULL OR @showRemoved = 1", SelectCustomColumns());

      // The cast holds because both SectionsSelectResponse constructors take a SectionsGrid.
      _query = ((SectionsGrid)_grid).ReplaceQueryMarks(_query);

      // Read in both WHERE clauses: with 0, rows whose dHdSectionRemoved is set are excluded.
      _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
      // Selects the localized text with StringId 1 that prefixes DefaultTimeZone and sLocale when
      // a section has no value of its own. Example: a null DefaultTimeZone shows that text
      // followed by the tProperty DefaultTimeZone value in parentheses.
      _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
      // Supplies the locale whose sLocale name appears in parentheses after that text when
      // DefaultLanguageId is null.
      _whereParameters.Add("defaultLanguageId", tLocale.GetDefaultDbLocaleId(), DbType.Int32);
    }
  }
}
