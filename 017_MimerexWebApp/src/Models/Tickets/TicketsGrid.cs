using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Resources;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Tickets
{
    /// <summary>
    /// Grid of tickets built on WebGrid. One class serves several lists. TicketsSelectResponse
    /// compares the grid name against two fixed names to add requester or node filters, and Mode
    /// switches between ticket rows and act rows.
    /// </summary>
    public class TicketsGrid : WebGrid
    {
        /// <summary>
        /// Grid name that both public constructors pass down to WebGrid. It matches neither name
        /// that TicketsSelectResponse checks, so a grid with this name gets neither the requester
        /// filter nor the node filter.
        /// </summary>
        public const string DEFAULT_PROFILE_NAME = "Console\\HdTicketListCtrl_AllRequest";

        /// <summary>
        /// Only the additionalData constructor sets this, from the '__document_hidden' entry. It
        /// stays false when that entry is absent or does not parse as a bool. HandleCallbackAsync
        /// copies it into UpdateOnlyActiveView for the unread count callback.
        /// </summary>
        private bool DocumentIsHidden = false;

        /// <summary>
        /// Decides in DeclareColumns between act rows (mAct) and ticket rows. The name constructor
        /// sets mTicket. A subclass that wants another mode has to set it before it calls
        /// DeclareColumns, because changing Mode later does not touch columns that are already
        /// declared.
        /// </summary>
        public ViewMode Mode { get; protected set; }
        /// <summary>
        /// True only when the runtime type is exactly TicketsGrid. GetType returns the derived
        /// type, so any subclass inherits this override and still reports false.
        /// </summary>
        public override bool RefreshRowSupported => GetType() == typeof(TicketsGrid);
        public override bool CheckOnlyRequester => true;
        public override bool CountTotalItems => true;

        /// <summary>
        /// Base setup shared by every constructor. It sets the mode, turns on highlighting, compact
        /// mode and relation browsing, copies the unread-count view limit and builds
        /// DisplayOptions. It declares no columns and loads no state; those steps belong to the
        /// calling constructor. The first TableDisplayOptions argument is true when the saved
        /// display mode for FullName is Tiles, and the last one is the negation of the
        /// TileViewsVisibility setting.
        /// </summary>
        protected TicketsGrid(string name) : base(name)
        {
            Mode = ViewMode.mTicket;
            AllowHighlight = true;
            AllowCompactMode = true;
            ViewOptions.AllowRelationsBrowsing = true;
            // DeclareColumns adds the UnreadTicketsCount expression column only when this limit is
            // above zero, so a value of 0 leaves that window calculation out of the grid.
            ViewOptions.AllowedUnreadTicketsCount = DbProperty.Tickets_UnreadCount_MaxViews;

            // pro ticket view chceme nastaveni na detailu podle nastaveni
            DisplayOptions = new TableDisplayOptions(TableViewSettings.GetDisplaySettings(FullName) == TableDisplayMode.Tiles,
                    true,
                    true,
                    CurrentUserSettings.DetailHorizontal!.Value,
                    false,
                    !CurrentUserSettings.TileViewsVisibility!.Value);
            // Copied from the global OptimizeGrids property. FormatQuery and ReplaceQueryMarks
            // read the same property directly to choose between LEFT and INNER joins.
            OptimizeForUnknown = DbProperty.OptimizeGrids;
        }

        /// <summary>
        /// Public constructor for callers that pass request extras. It goes through the protected
        /// (additionalData, name) constructor with the default name, which reads
        /// '__document_hidden', and then declares the columns. Unlike the parameterless
        /// constructor, it calls neither LoadState nor SetUnreadTicketCountCache.
        /// </summary>
        public TicketsGrid(Dictionary<string, string> additionalData) : this(additionalData, DEFAULT_PROFILE_NAME)
        {
            DeclareColumns();
            // DisplayOptions is built again here with the same arguments the name constructor
            // used, this time after DeclareColumns has run.
            DisplayOptions = new TableDisplayOptions(TableViewSettings.GetDisplaySettings(FullName) == TableDisplayMode.Tiles,
                    true,
                    true,
                    CurrentUserSettings.DetailHorizontal!.Value,
                    false,
                    !CurrentUserSettings.TileViewsVisibility!.Value);
        }

        /// <summary>
        /// Public default constructor. After the base setup it declares the columns, loads the
        /// saved grid state and fills the unread ticket count cache for the signed-in person.
        /// LoadState is called only once the columns exist.
        /// </summary>
        public TicketsGrid() : this(DEFAULT_PROFILE_NAME)
        {
            DeclareColumns();
            LoadState();
            SetUnreadTicketCountCache(PersonPrincipal.CurrentPersonId);
        }

        /// <summary>
        /// Reads the optional '__document_hidden' entry. A null dictionary, a missing key or a
        /// value that bool.TryParse rejects all leave DocumentIsHidden false. Only a parsable
        /// 'true' or 'false', in any letter case, changes it.
        /// </summary>
        protected TicketsGrid(Dictionary<string, string>? additionalData, string name) : this(name)
        {
            if (additionalData is not null
                && additionalData.TryGetValue("__document_hidden", out var value)
                && bool.TryParse(value, out bool isHidden))
            {
                DocumentIsHidden = isHidden;
            }
        }

        public override string GetInitialProfileValue()
        {
            string value = LoadDefaultStateFromDefaultProfile();
            if (value == null)
            {
                // CurrentPerson is dereferenced with !, so this fallback expects a signed-in
                // person.
                value = PersonPrincipal.CurrentPerson!.HaveAnySectionAnyRole() ? Localization.Console_HdTicketListCtrl_AllRequest : Localization.Console_HdTicketListCtrl_AllRequest_RequesterOnly;
                value = value.Replace("%s", "@me");
            }
            return value;
        }

        /// <summary>
        /// Builds the space-separated CSS class list for one row. Every row gets
        /// 'iHdTicketId-&lt;id&gt;'. Unread, guid and relation-parent classes are appended when
        /// their values are present. A closed or removed row gets 'grid-ticket-closed' instead of
        /// the base grid's classes. Example: id 42, TicketDisplayed false, no guid or parent, and a
        /// ClosedDate give 'iHdTicketId-42 grid-ticket-unread  grid-ticket-closed '. The doubled
        /// and trailing spaces are harmless in a class attribute.
        /// </summary>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            string result = "iHdTicketId-" + rowData["iHdTicketId"];
            // Only an explicit false marks the row unread. The query returns NULL for
            // TicketDisplayed when the mark behavior is 0, or when the behavior is 1 and the
            // person is not involved in the ticket; such rows get no unread class. A ticket with
            // no PersonTicketDisplay row gets ~ISNULL(NULL,1), which is 0, so it shows as unread.
            if (rowData["TicketDisplayed"] != null && !(bool)rowData["TicketDisplayed"])
                result += " grid-ticket-unread ";

            // guid and relationParent are read through ?.ToString(), so a null value and an empty
            // string both skip their class.
            if (!String.IsNullOrEmpty(rowData["guid"]?.ToString()))
                result += " " + "guid-" + rowData["guid"] + " ";

            if (!String.IsNullOrEmpty(rowData["relationParent"]?.ToString()))
                result += " " + "relation-row-" + rowData["relationParent"] + " ";

            // Closed or removed rows never reach base.RowClass, so any class the base grid would
            // add is missing on them.
            if (rowData["ClosedDate"] != null || rowData["dHdTicketRemoved"] != null)
                result += " grid-ticket-closed ";
            else
                result += " " + base.RowClass(rowData);

            return result;
        }

        /// <summary>
        /// Produces the parameter dictionary for one cell template, chosen by dbColumn. Columns not
        /// handled here go to the base grid. The checks run in order and the first match returns,
        /// so each column name is served by one branch only. Several branches use the
        /// ClosedDate/dHdTicketRemoved pair to grey out or disable finished tickets. The method
        /// writes into rowData: TileColor on every call, and NextActionDeadlineHoursLeft in its own
        /// branch, so anything that reads the row afterwards sees the converted values.
        /// </summary>
        public override Dictionary<string, object?>? CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Runs before the column dispatch, whatever the column. A numeric color becomes '#'
            // plus its hex string. Once converted, the stored value starts with '#', int.TryParse
            // fails on it, and later calls for the same row leave it unchanged.
            if (rowData["TileColor"] != null)
            {
                if (int.TryParse(rowData["TileColor"]?.ToString(), out int color))
                {
                    rowData["TileColor"] = "#" + ((int?)color).GetTileColorHexaString();
                }
            }

            // Section cell. It packs a SectionTile with an icon URL, the already converted tile
            // color, a removed flag for closed or removed tickets, and the section name. A null
            // TileType falls back to tile type 1. The icon URL carries
            // CacheParams.SectionIcons.Value as 'v', so the URL changes whenever that value
            // changes.
            if (dbColumn == "sHdTicketHdSection")
            {
                var parameters = new Dictionary<string, object?>();
                SectionTile tile = new SectionTile
                {
                    tile = UrlHelper.DefaultAction("Icon", "Section", new
                    {
                        icon = rowData["SectionIconId"],
                        v = CacheParams.SectionIcons.Value
                    }),
                    color = (string)rowData["TileColor"],
                    isShortcut = false,
                    isRemoved = rowData["ClosedDate"] != null || rowData["dHdTicketRemoved"] != null,
                    tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : 1,
                    name = (string)rowData["sHdTicketHdSection"]
                };
                parameters.Add("section", tile);
                return parameters;
            }

            // Portrait cells. The act sender, requester, solver and requested-for person each pass
            // their person id, display name and portrait hash column, plus
            // DisplayOptions.ShowTiles, to PortraitModel. DeclareColumns attaches these id and
            // hash data columns to the matching portrait column.
            if (dbColumn == "sActFrom")
            {
                return PortraitModel.GetPortraitCellData(rowData["liActFromPersonId"], rowData["sActFrom"], rowData["ActPersonFromPortraitHash"], DisplayOptions.ShowTiles);
            }

            if (dbColumn == "sHdTicketUser")
            {
                return PortraitModel.GetPortraitCellData(rowData["liHdTicketUserPersonId"], rowData["sHdTicketUser"], rowData["PersonPortraitHash"], DisplayOptions.ShowTiles);
            }

            if (dbColumn == "sHdTicketSolverPerson")
            {
                return PortraitModel.GetPortraitCellData(rowData["liHdTicketSolverPersonId"], rowData["sHdTicketSolverPerson"], rowData["SolverPortraitHash"], DisplayOptions.ShowTiles);
            }
            // A solver group has no person, so the id and hash are null and an extra false
            // argument is passed.
            if (dbColumn == "SolverGroup")
            {
                return PortraitModel.GetPortraitCellData(null, rowData["SolverGroup"], null, DisplayOptions.ShowTiles, false);
            }

            // The query fills RequestedForName with the requested-for person's name unless that
            // person equals the guest returned by its TOP 1 lookup. In that case it uses the
            // ticket's sHdTicketUser text. A NULL RequestedForPersonId makes the != comparison
            // unknown, so it also takes the sHdTicketUser fallback.
            if (dbColumn == "RequestedForName")
            {
                return PortraitModel.GetPortraitCellData(rowData["RequestedForPersonId"], rowData["RequestedForName"], rowData["RequestedForPersonPortraitHash"], DisplayOptions.ShowTiles);
            }

            // Object cell. The query builds Objects from the localized class name and node name of
            // the ticket's lowest-id non-removed node, and appends ';...(+n)' for the other nodes;
            // three nodes give ';...(+2)'. With no node, the concatenation is NULL. The icon path
            // is added only when the text is present, and a closed or removed ticket is greyed
            // out.
            if (dbColumn == "Objects")
            {
                Dictionary<string, object?> parameters = new Dictionary<string, object?>();
                parameters.Add("text", rowData["Objects"]);
                if (rowData["Objects"] != null)
                {
                    // The URL combines the node's icon id with CacheParams.ObjectIcons.Value as
                    // 'v'.
                    parameters.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new
                    {
                        icon = (int?)rowData["lintIconId"],
                        v = CacheParams.ObjectIcons.Value
                    }));
                }

                parameters.Add("isGrayedOut", rowData["ClosedDate"] != null || rowData["dHdTicketRemoved"] != null);

                return parameters;
            }

            // Status icon cell. It always yields exactly two (icon, CSS class, tooltip) tuples. A
            // tuple of three nulls fills an empty slot so both positions stay aligned across rows,
            // and showText is false, so only icons are drawn. Example: an open ticket with a
            // deadline, no SLA pause, no resolution, no approval and no solver gives [empty, red
            // person warning with the NoSolver tooltip].
            if (dbColumn == "sHdTicketIcon")
            {
                Dictionary<string, object?> parameters = new Dictionary<string, object?>();
                List<Tuple<string?, string?, string?>> icons = new List<Tuple<string?, string?, string?>>();

                // A removed ticket shows only the red dismiss icon in the second slot, whatever
                // its other dates are.
                if (rowData["dHdTicketRemoved"] != null)
                {
                    icons.Add(new Tuple<string?, string?, string?>(null, null, null));
                    icons.Add(new Tuple<string?, string?, string?>("dismiss_20_regular", "fabric-icon__red", Localization.RemovedTicket));
                }
                else
                {
                    // First slot: a clock when the ticket has neither a deadline nor a resolution
                    // and its SLA is not paused; otherwise a pause icon while the SLA is paused,
                    // or else empty. The query returns dHdTicketDeadline as NULL while the SLA is
                    // paused, so the IsSlaPaused test is what keeps a paused ticket from getting
                    // the clock. The non-nullable cast needs IsSlaPaused to hold a value whenever
                    // both dates are null.
                    if (rowData["dHdTicketDeadline"] == null && rowData["dHdTicketResolved"] == null && !(bool)rowData["IsSlaPaused"])
                    {
                        icons.Add(new Tuple<string?, string?, string?>("clock_20_regular", "fabric-icon__red", Localization.TicketHasNotSetTimeToSolve));
                    }
                    else
                    {
                        if ((bool?)rowData["IsSlaPaused"] == true)
                        {
                            icons.Add(new Tuple<string?, string?, string?>("pause_20_regular", "fabric-icon__secondary", Localization.SLAIsStopedOnTicket));
                        }
                        else
                        {
                            icons.Add(new Tuple<string?, string?, string?>(null, null, null));
                        }
                    }
                    
                    // Second slot, in priority order. Resolved and closed leaves it empty.
                    // Resolved with an approval shows the question icon; resolved without one
                    // shows the green check. An unresolved ticket under approval shows the
                    // question icon. An unresolved ticket with no solver person shows the red
                    // person warning. Anything else leaves the slot empty.
                    if (rowData["dHdTicketResolved"] != null)
                    {
                        if (rowData["ClosedDate"] != null)
                        {
                            icons.Add(new Tuple<string?, string?, string?>(null, null, null));
                        }
                        else if (rowData["ApprovalId"] != null)
                        {
                            icons.Add(new Tuple<string?, string?, string?>("question_circle_20_regular", "fabric-icon__primary", Localization.ApprovingIsInProgress));
                        }
                        else
                        {
                            icons.Add(new Tuple<string?, string?, string?>("checkmark_circle_20_regular", "fabric-icon__green", Localization.SolvedTicket));
                        }
                    }
                    else if (rowData["ApprovalId"] != null)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("question_circle_20_regular", "fabric-icon__primary", Localization.ApprovingIsInProgress));
                    }
                    else if (rowData["liHdTicketSolverPersonId"] == null)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("person_warning_20_regular", "fabric-icon__red", Localization.NoSolver));
                    }
                    else
                    {
                        icons.Add(new Tuple<string?, string?, string?>(null, null, null));
                    }
                }
               
                parameters.Add("showText", false);
                parameters.Add("icons", icons);

                return parameters;
            }

            // The Priority cell gets the numeric order rather than the text, and Convert.ToInt32
            // turns a null PriorityOrder into 0. The size follows the small-grid user setting, and
            // a closed or removed ticket is disabled.
            if (dbColumn == "Priority")
            {
                var parameters = new Dictionary<string, object?>();
                int priorityOrder = Convert.ToInt32(rowData["PriorityOrder"]);
                parameters.Add("priorityOrder", priorityOrder);
                parameters.Add("size", CurrentUserSettings.SmallGridSize.Value ? "small" : "medium");
                parameters.Add("disable", rowData["ClosedDate"] != null || rowData["dHdTicketRemoved"] != null);
                return parameters;
            }

            // Status cell. It sends the state's sort order, the approval-state and SLA-pause flags
            // as nullable bools, the size and the disabled flag. As with Priority, a null
            // TicketStatusOrder becomes 0.
            if (dbColumn == "TicketState")
            {
                var parameters = new Dictionary<string, object?>();
                var ticketStatusOrder = Convert.ToInt32(rowData["TicketStatusOrder"]);
                parameters.Add("ticketStatusOrder", ticketStatusOrder);
                parameters.Add("IsApproval", (bool?)rowData["IsInApprovalStatus"]);
                parameters.Add("IsSlaPaused", (bool?)rowData["IsSlaPaused"]);
                parameters.Add("size", CurrentUserSettings.SmallGridSize.Value ? "small" : "medium");
                parameters.Add("disable", rowData["ClosedDate"] != null || rowData["dHdTicketRemoved"] != null);
                return parameters;
            }

            // Next-action countdown cell. showText is true, so the text appears beside the icon. A
            // paused SLA wins over the hours. Otherwise: 0 hours or fewer gives the filled high
            // warning; more than 0 and up to 8 gives the regular medium warning, whose tooltip is
            // formatted with 8; more than 8, or no value, leaves the slot empty. For 5.5 hours
            // left the medium warning shows; for -1 the high one shows.
            if (dbColumn == "NextActionDeadlineHoursLeft")
            {
                var parameters = new Dictionary<string, object?>();
                List<Tuple<string?, string?, string?>> icons = new List<Tuple<string?, string?, string?>>();
                // When the SLA is paused after a first reaction, the query fills this value with
                // the minutes to the earlier of the internal target deadline and the current
                // task's due date, divided by 60, so 90 minutes reads as 1.5. The unboxing cast
                // expects a boxed double or null.
                double? num = (double?)rowData["NextActionDeadlineHoursLeft"];
                
                if ((bool?)rowData["IsSlaPaused"] == true)
                {
                    icons.Add(new Tuple<string?, string?, string?>("pause_20_regular", "fabric-icon__secondary", Localization.SLAIsStopedOnTicket));
                }
                else if (num.HasValue)
                {
                    if (num.Value <= 0)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("warning_20_filled", "alert-icon-high", Localization.DeadlineWasNotMet));
                    }
                    else if (num <= 8)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("warning_20_regular", "alert-icon-medium", string.Format(Localization.ThereIsLessThanXHoursToDeadline, 8)));
                    }
                    else
                    {
                        icons.Add(new Tuple<string?, string?, string?>(null, null, null));
                    }
                }
                else
                {
                    icons.Add(new Tuple<string?, string?, string?>(null, null, null));
                }

                // The raw number in the row is replaced by its hours-and-minutes text, so the
                // template shows formatted text. A null value stays null.
                rowData["NextActionDeadlineHoursLeft"] = num?.ToString().ToHoursAndMinutesFormat();

                parameters.Add("showText", true);
                parameters.Add("icons", icons);

                return parameters;
            }

            // Act subject cell for act rows. It takes the first id column that passes its test, in
            // a fixed order, and pairs it with a kind code for the Act controller. The codes are:
            // 1 for iActId, 3 for liActHdTicketApprovalItemId, 4 for TicketChangeId, 5 and 6 for
            // RelationId without and with RelationRemoved, 7 for SlaAlertId, 8 and 9 for
            // TicketNodeId, and 10 to 12 for TicketTaskId. When nothing matches, an empty
            // dictionary is returned and the cell gets neither text nor link.
            if (dbColumn == "sAct")
            {
                var kind = 0;
                var id = 0;
                int? ticketId = null;
                if (rowData["iActId"] != null)
                {
                    id = (int)rowData["iActId"];
                    kind = 1;
                }
                else if (rowData["liActHdTicketApprovalItemId"] != null)
                {
                    id = (int)rowData["liActHdTicketApprovalItemId"];
                    kind = 3;
                }
                else if (rowData["TicketChangeId"] != null)
                {
                    id = (int)rowData["TicketChangeId"];
                    kind = 4;
                }
                else if (rowData["RelationId"] != null && rowData["RelationRemoved"] == null)
                {
                    id = (int)rowData["RelationId"];
                    kind = 5;
                    ticketId = (int)rowData["iHdTicketId"];
                }
                else if (rowData["RelationId"] != null && rowData["RelationRemoved"] != null)
                {
                    id = (int)rowData["RelationId"];
                    kind = 6;
                    ticketId = (int)rowData["iHdTicketId"];
                }
                else if (rowData["SlaAlertId"] != null)
                {
                    id = (int)rowData["SlaAlertId"];
                    kind = 7;
                }
                else if (rowData["TicketNodeId"] != null && (rowData["TicketNodeRemoved"] == null || !rowData["dAct"].Equals(rowData["TicketNodeRemoved"])))
                {
                    id = (int)rowData["TicketNodeId"];
                    kind = 8;
                }
                else if (rowData["TicketNodeId"] != null && rowData["TicketNodeRemoved"] != null && rowData["dAct"].Equals(rowData["TicketNodeRemoved"]))
                {
                    id = (int)rowData["TicketNodeId"];
                    kind = 9;
                }
                else if (rowData["TicketTaskId"] != null && (rowData["TicketTaskRemoved"] == null || !rowData["dAct"].Equals(rowData["TicketTaskRemoved"]))
                    && (rowData["TicketTaskCompleted"] == null || !rowData["dAct"].Equals(rowData["TicketTaskCompleted"])))
                {
                    id = (int)rowData["TicketTaskId"];
                    kind = 10;
                }
                else if (rowData["TicketTaskId"] != null && rowData["TicketTaskRemoved"] != null && rowData["dAct"].Equals(rowData["TicketTaskRemoved"]))
                {
                    id = (int)rowData["TicketTaskId"];
                    kind = 11;
                }
                else if (rowData["TicketTaskId"] != null && rowData["TicketTaskCompleted"] != null && rowData["dAct"].Equals(rowData["TicketTaskCompleted"]))
                {
                    id = (int)rowData["TicketTaskId"];
                    kind = 12;
                }

                // id > 0 also rejects a zero or negative id even after a kind was chosen, so such
                // rows get the empty dictionary too.
                if (id > 0 && kind > 0)
                {
                    // Only the relation branches, kinds 5 and 6, set ticketId, so only their links
                    // carry the ticket id in the route values.
                    return new Dictionary<string, object?>() {
                        {"text", (string)rowData["sAct"]},
                        {"url", UrlHelper.DefaultAction("Index", "Act", ticketId != null ? new { actId = id, actKind = kind, ticketId = ticketId } : new { actId = id, actKind = kind })},
                    };
                }
                return new Dictionary<string, object?>();
            }

            // Alert cell. The query builds the alert text from the alert type's localized template
            // and replaces '$1' with Param1 when Param1 exists. High and medium severity use the
            // filled warning icon with their own classes; low uses the regular one. A null
            // severity, or one equal to none of the three enum values, gives no icon, but the text
            // is still shown because showText is true.
            if (dbColumn == "TicketAlert")
            {
                Dictionary<string, object?> parameters = new Dictionary<string, object?>();
                List<Tuple<string?, string?, string?>> icons = new List<Tuple<string?, string?, string?>>();

                if (rowData["TicketAlertSeverityId"] != null)
                {
                    if ((int)rowData["TicketAlertSeverityId"] == (int)API.Common.Model.Enums.EHdTicketAlertSeverity.HdTicketAlertSeverityHigh)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("warning_20_filled", "alert-icon-high", rowData["TicketAlert"].ToString()));
                    }
                    if ((int)rowData["TicketAlertSeverityId"] == (int)API.Common.Model.Enums.EHdTicketAlertSeverity.HdTicketAlertSeverityMedium)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("warning_20_filled", "alert-icon-medium", rowData["TicketAlert"].ToString()));
                    }
                    if ((int)rowData["TicketAlertSeverityId"] == (int)API.Common.Model.Enums.EHdTicketAlertSeverity.HdTicketAlertSeverityLow)
                    {
                        icons.Add(new Tuple<string?, string?, string?>("warning_20_regular", "alert-icon-low", rowData["TicketAlert"].ToString()));
                    }
                }

                parameters.Add("showText", true);
                parameters.Add("icons", icons);

                return parameters;
            }

            // Tag cell. The query's TicketTag join is limited to @curPersonId, so the color and
            // name are the signed-in person's own tag on the ticket.
            if (dbColumn == "TicketTagTypeName")
            {
                var parameters = new Dictionary<string, object?>() {
                    { "Color" , rowData["TicketTagTypeColor"] },
                    { "Name" , rowData["TicketTagTypeName"]},
                    { "Size" , CurrentUserSettings.SmallGridSize.Value ? "small" : "medium" },
                };

                return parameters;
            }

            // Participant cell. The query fills RequestParticipantName only when the ticket has
            // exactly one participant, because the RPP join requires ParticipantCount = 1. With
            // two or more, the localized 'more than one' text in parentheses is shown instead. A
            // null count counts as 0, and a null name becomes an empty string.
            if (dbColumn == "RequestParticipantName")
            {
                var value = rowData["RequestParticipantName"]?.ToString();
                if ((int)(rowData["RequestParticipantCount"] ?? 0) > 1)
                {
                    value = $"({Localization.MoreThanOneRequestParticipant})";
                }
                return new Dictionary<string, object?>() {
                    { "value" , value ?? string.Empty },
                };
            }

            // Ticket name cell. RelationsStaticModel builds it from the row and from whether the
            // active view is browsing relations.
            if (dbColumn == "sHdTicket")
            {
                return RelationsStaticModel.GetCustomViewParameters(rowData, ActiveView.RelationsBrowsing);
            }

            // Ticket number link. The id is both the link text and part of the controller
            // argument, so ticket 42 links with action 'Index' and 'Ticket/42'.
            if (dbColumn == "iHdTicketId")
            {
                var id = (int)rowData["iHdTicketId"];
                return new Dictionary<string, object?>() {
                    { "text" , id.ToString()},
                    { "url" , UrlHelper.DefaultAction("Index", "Ticket/" + id.ToString()) }
                };
            }

            // All other columns use the base grid's parameters.
            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Column keys passed to AddDbColumn and AddCheckboxColumn. DeclareColumns turns only some
        /// members into columns; others just share a name with a result column of the query.
        /// Members take implicit consecutive values from 0, so inserting a member shifts the number
        /// of every member after it.
        /// </summary>
        public enum ColumnIds
        {
            dHdTicket,
            sEmpty24,
            sHdTicket,
            mHdTicketNotice,
            dHdTicketDeadline,
            iHdTicketId,
            sHdTicketIcon,
            sHdTicketHdSection,
            sEmpty2,
            sEmpty3,
            sEmpty4,
            sEmpty5,
            sEmpty6,
            sEmpty7,
            sEmpty8,
            sEmpty9,
            sEmpty10,
            sEmpty11,
            sEmpty12,
            sHdTicketSolverPerson,
            sHdTicketSolverPersonPhone,
            sHdTicketSolverPersonMobile,
            sHdTicketSolverPersonEmail,
            sHdTicketSolverPersonOffice,
            sHdTicketSolverPersonDepartment,
            dHdTicketResolved,
            sEmpty20,
            TicketState,
            sHdTicketGroup,
            Priority,
            sEmpty19,
            dHdTicketReceived,
            sEmpty22,
            sHdTicketDeviceCode,
            sActIcon,
            dAct,
            sActKind,
            sAct,
            mActNotice,
            sActFrom,
            sActTo,
            sHdTicketUser,
            sHdTicketUserEmail,
            sHdTicketUserPhone,
            mHdTicketUserContact,
            sHdTicketUserMobile,
            sHdTicketUserOffice,
            sHdTicketUserDepartment,
            sHdTicketUserWorkPosition,
            sHdTicketUserCompany,
            mHdTicketStartingActNotice,
            sHdTicketRoom,
            sHdTicketRoomFloor,
            sHdTicketRoomKind,
            sHdTicketBuilding,
            nHdTicketWorkHours,
            sEmpty23,
            Objects,
            sEmpty26,
            sEmpty27,
            dHdTicketLastAct,
            dHdTicketRemoved,
            sHdTicketSla,
            iHdTicketSolverOrder,
            sEmpty18,
            nHdTicketTravelHours,
            nHdTicketTravelKm,
            nActWorkHoursRounded,
            nActTravelHoursRounded,
            nActTravelKmRounded,
            bNoCharge,
            sEmpty29,
            sEmpty30,
            sEmpty31,
            sEmpty32,
            sEmpty28,
            sHdTicketWaitingForEmail,
            sEmpty13,
            sEmpty14,
            sEmpty15,
            NextAction,
            NextActionDeadline,
            sUserAccount,
            sTopSection,
            nWaitingForUserHours,
            nWaitedForUserHours,
            nOpenTimeHours,
            nOpenTimeWithoutWaitingHours,
            sEmpty16,
            sEmpty17,
            Process,
            Impact,
            Urgency,
            ChildCount,
            OpenChildCount,
            RelationName,
            RelationCount,
            UserEmail2,
            UserPhone2,
            RelatedAccount,
            FeedbackSolveSpeed,
            FeedbackProfessionality,
            FeedbackExpertise,
            FeedbackComment,
            Subscriber,
            TimeForReopenByUserTo,
            ClosedDate,
            ToSolve,
            ToApprove,
            sEmpty109,
            LastReaction,
            NextActionDeadlineHoursLeft,
            TicketDisplayed,
            PersonEventDisplayed,
            InternalTarget,
            InternalTargetDeadline,
            bWaitingForUser,
            sActToEmail,
            sActCc,
            sActFromWorkPosition,
            mActFromContact,
            sActFromOffice,
            sActFromMobile,
            sActFromDepartment,
            sActFromCompany,
            sActFromPhone,
            CreatedbyPerson,
            sActFromEmail,
            FeedbackGeneral,
            sEmpty25,
            cCheckBoxSelect,

            showRelationsArrow,
            relationParent,
            SlaPausedTotal,
            SlaPausedCurrent,
            OpenedWithoutSlaPause,
            StartingActKind,
            UnreadTicketsCount,
            TicketAlert,
            TicketAlertSeverity,
            TicketPersonOrRequestParticipant,
            RequestParticipantName,
            RequestedForName,
            TicketTagTypeName,
            TicketTagTypeColor,
            TicketTagTypeId,
            SolverGroup,
            LastDisplayed,
            Text,
            TicketStatusOrder,
            IsInApprovalStatus,
            HasPriority,
        }

        /// <summary>
        /// Mode values with implicit numbers 0 to 4. In DeclareColumns, mAct gets its own act
        /// column set, mRelated adds TrId, and mCommunication is the only mode without the checkbox
        /// column. All modes other than mAct share the ticket columns.
        /// </summary>
        public enum ViewMode : int
        {
            mAct,
            mTicket,
            mRelated,
            mSearch,
            mCommunication
        }

        public enum TicketMarkBehavior : int
        {
            eTicketMarkBehaviorNone = 0,
            eTicketMarkBehaviorTODO = 1,
            eTicketMarkBehaviorAll = 2,
        }

        /// <summary>
        /// Registers the grid's columns for the current Mode and person. The order is: selection
        /// checkbox, mode-specific leading columns, columns common to all modes, staff columns
        /// skipped when currentPersonOnlyUser is set, hidden data columns, custom-field columns,
        /// and last the unread count expression. Data column names are the result column names that
        /// the query returns and CustomViewParameters reads.
        /// </summary>
        public override void DeclareColumns()
        {
            // Work and travel hour columns need the WorkTime global role. They are per act in mAct
            // and per ticket in the other modes.
            bool showWorkHours = PersonPrincipal.CurrentPerson!.HaveGlobalRoles(tPerson.GlobalRoles.WorkTime);

            // Holds whichever column gets its sort key or flags adjusted after AddDbColumn
            // returns. The same variable is reused for the icon, priority and solver-order
            // columns.
            ColumnDefinition? columnOrder = null;
            ColumnDefinition? columnPersonFrom = null;
            ColumnDefinition? columnNextActionDeadlineHoursLeft = null;

            // The checkbox is added in every mode except mCommunication, and only for people not
            // limited to their own tickets.
            if (Mode == ViewMode.mTicket || Mode == ViewMode.mRelated || Mode == ViewMode.mSearch || Mode == ViewMode.mAct)
            {
                if (!currentPersonOnlyUser)
                {
                    AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode);
                }
            }

            #region HdTicket
            if (Mode == ViewMode.mAct)
            {
                // The act icon column sorts by the act kind text. The Flags assignment replaces
                // the flags passed a line earlier, trading AlignLeft for hiding in compact mode.
                columnOrder = AddDbColumn(Localization.Icons, ColumnIds.sActIcon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                columnOrder.OrderBy = "[sActKind]";
                columnOrder.Flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode;
                AddDbColumn(Localization.Date, ColumnIds.dAct, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn(Localization.Kind, ColumnIds.sActKind, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.Subject, ColumnIds.sAct, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfName);
                AddDbColumn(Localization.Record, ColumnIds.mActNotice, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // Kept so that the sender's person id and portrait hash data columns can be
                // attached to this column near the end of the method.
                columnPersonFrom = AddDbColumn(Localization.From, ColumnIds.sActFrom, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
                AddDbColumn(Localization.To, ColumnIds.sActTo, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
                AddDbColumn(Localization.Read, ColumnIds.PersonEventDisplayed, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.Text, ColumnIds.Text, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                if (showWorkHours)
                {
                    AddDbColumn(Localization.WorkHours, ColumnIds.nActWorkHoursRounded, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                    AddDbColumn(Localization.TravelHours, ColumnIds.nActTravelHoursRounded, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                    AddDbColumn(Localization.TravelKm, ColumnIds.nActTravelKmRounded, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.DontCharge, ColumnIds.bNoCharge, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                }
            }
            else
            {
                // The ticket icon column sorts by the query's iIconOrder, then by hours left.
                // iIconOrder ranks open tickets 1 when past their next deadline, 2 without
                // deadline and solver, 3 without solver, 4 without deadline, 9 otherwise, and 12
                // while the SLA is paused. Resolved tickets rank 10, closed ones 11. An ascending
                // sort therefore puts overdue tickets first, and within one rank the tickets with
                // the fewest hours left.
                columnOrder = AddDbColumn(Localization.Icons, ColumnIds.sHdTicketIcon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                columnOrder.OrderBy = "[iIconOrder],[NextActionDeadlineHoursLeft]";
                // As with the act icon column, the reassigned flags drop AlignLeft and hide the
                // column in compact mode.
                columnOrder.Flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode;
                AddDbColumn(Localization.Read, ColumnIds.TicketDisplayed, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.Tag2, ColumnIds.TicketTagTypeName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/TicketTagCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode);
                // Hidden copies of the tag fields, which the tag cell reads through
                // CustomViewParameters.
                AddDataColumn("TicketTagTypeColor", false, null, true);
                AddDataColumn("TicketTagTypeId", false, null, true);
                AddDataColumn("TicketTagTypeName", false, null, true);
            }

            AddDbColumn(Localization.State, ColumnIds.TicketState, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/TicketStatusCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender);

            // The query fills RelatedAccount from the ticket's related account when the section's
            // ticket type has a 'RelatedAccountId' column. Otherwise it uses the typed company
            // text when the requester is missing, a guest or shared, and the requester's account
            // in all remaining cases. A NULL result becomes an empty string.
            AddDbColumn(Localization.RelatedAccount, ColumnIds.RelatedAccount, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Deadline, ColumnIds.dHdTicketDeadline, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Service, ColumnIds.sHdTicketHdSection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // The name column uses the relations cell, whose parameters come from
            // RelationsStaticModel in CustomViewParameters.
            AddDbColumn(Localization.RequestName, ColumnIds.sHdTicket, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/RelationsCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode | ColumnDefinition.EGridListHeaderDataFlag.gccfName);
            AddDbColumn(Localization.RequestNumber, ColumnIds.iHdTicketId, SqlDbType.Int, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode);
            AddDbColumn(Localization.StartingActNotice, ColumnIds.mHdTicketStartingActNotice, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // Kept so that lintIconId, which the object icon URL needs, can be attached to this
            // column later.
            var columnObjects = AddDbColumn(Localization.Objects, ColumnIds.Objects, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Resolved, ColumnIds.dHdTicketResolved, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Closed, ColumnIds.ClosedDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Removed, ColumnIds.dHdTicketRemoved, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn(Localization.Created, ColumnIds.dHdTicket, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);

            // columnPersonUser, columnPersonSolver and columnPersonRequestedFor are kept so their
            // person id and portrait hash data columns can be attached to them further down.
            var columnPersonUser = AddDbColumn(Localization.Requester, ColumnIds.sHdTicketUser, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
            AddDbColumn(Localization.RequesterEmail, ColumnIds.sHdTicketUserEmail, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterPhone, ColumnIds.sHdTicketUserPhone, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterMobile, ColumnIds.sHdTicketUserMobile, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterOffice, ColumnIds.sHdTicketUserOffice, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterCompany, ColumnIds.sHdTicketUserCompany, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterDepartment, ColumnIds.sHdTicketUserDepartment, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterWorkPosition, ColumnIds.sHdTicketUserWorkPosition, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterContact, ColumnIds.mHdTicketUserContact, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            var columnPersonSolver = AddDbColumn(Localization.Solver, ColumnIds.sHdTicketSolverPerson, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
            AddDbColumn(Localization.SolverGroup, ColumnIds.SolverGroup, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);

            AddDbColumn(Localization.TicketStartingActKind, ColumnIds.StartingActKind, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.Notification, ColumnIds.TicketAlert, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode);
            AddDbColumn(Localization.AlertSeverity, ColumnIds.TicketAlertSeverity, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequestParticipants, ColumnIds.RequestParticipantName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            var columnPersonRequestedFor = AddDbColumn(Localization.RequestedForShort, ColumnIds.RequestedForName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Localization.ChildCount, ColumnIds.ChildCount, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, visible: true);
            AddDbColumn(Localization.OpenChildCount, ColumnIds.OpenChildCount, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, visible: true);

            AddDbColumn(Localization.Organization, ColumnIds.sUserAccount, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // sTopSection is the localized section path up to the first '/', so 'A/B' gives 'A'. A
            // name without '/' is kept whole.
            AddDbColumn(Localization.TopService, ColumnIds.sTopSection, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // Process is the localized name of the section's ticket type.
            AddDbColumn(Localization.Process, ColumnIds.Process, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // Outside mAct, the tile color, tile type and section icon id feed the section tile
            // built in CustomViewParameters.
            if (Mode != ViewMode.mAct)
            {
                AddDbColumn(Localization.LinkType, ColumnIds.RelationName, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // The message tag and the ticket name are also registered as hidden data columns
                // flagged as names and always fetched.
                AddDataColumn("sHdTicketMessageTag").Flags = ColumnDefinition.EGridListHeaderDataFlag.gccfName | ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender;
                AddDataColumn("sHdTicket").Flags = ColumnDefinition.EGridListHeaderDataFlag.gccfName | ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender;
                // For these data columns only the SQL type is set after creation.
                AddDataColumn("TileColor").Type = SqlDbType.NVarChar;
                AddDataColumn("TileType").Type = SqlDbType.Bit;
                AddDataColumn("SectionIconId").Type = SqlDbType.NVarChar;
                AddDataColumn("sHdTicketUser", false);
            }
            // Portrait hashes attached to the requester and solver portrait columns, where the
            // portrait cells read them.
            AddDataColumn("PersonPortraitHash", false, columnPersonUser, true);
            AddDataColumn("SolverPortraitHash", false, columnPersonSolver, true);
            AddDbColumn(Localization.RelationCount, ColumnIds.RelationCount, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight, true);

            AddDbColumn(Localization.RequesterPhone2, ColumnIds.UserPhone2, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.RequesterEmail2, ColumnIds.UserEmail2, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // The query sets ToSolve for an unremoved, unresolved ticket in three cases: the
            // person is its solver; it has no solver and no solver group while the person is a
            // section operator; or its solver group includes the person and no other solver is
            // set.
            AddDbColumn(Localization.ToSolve, ColumnIds.ToSolve, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // ToApprove and Subscriber are true when the approval authority view or the Subscriber
            // table lists the current person for the ticket.
            AddDbColumn(Localization.ToApprove, ColumnIds.ToApprove, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Subscription, ColumnIds.Subscriber, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // True when the current person is the requester or a listed request participant.
            AddDbColumn(Localization.TicketPersonOrRequestParticipant, ColumnIds.TicketPersonOrRequestParticipant, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LastAct, ColumnIds.dHdTicketLastAct, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender);
            // Staff-only block, skipped when currentPersonOnlyUser is set. It holds the priority,
            // notes, SLA, solver order, feedback, timing and solver contact columns.
            if (!currentPersonOnlyUser)
            {
                // Priority sorts by the numeric PriorityOrder, not by the displayed short text.
                columnOrder = AddDbColumn(Localization.Priority, ColumnIds.Priority, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PriorityCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender);
                columnOrder.OrderBy = "PriorityOrder";
                AddDbColumn(Localization.Notes, ColumnIds.mHdTicketNotice, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, true);
                AddDbColumn(Localization.Group, ColumnIds.sHdTicketGroup, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.Received, ColumnIds.dHdTicketReceived, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn(Localization.SLA, ColumnIds.sHdTicketSla, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // Solver order sorts by iHdTicketSolverOrderAux first. The query sets it to 1 when
                // the order is NULL and 0 otherwise, so in an ascending sort tickets without an
                // order come after all ordered ones.
                columnOrder = AddDbColumn(Localization.Order, ColumnIds.iHdTicketSolverOrder, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                columnOrder.OrderBy = "iHdTicketSolverOrderAux,iHdTicketSolverOrder";
                AddDbColumn(Localization.FeedbackGeneral, ColumnIds.FeedbackGeneral, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.FeedbackExpertise, ColumnIds.FeedbackExpertise, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.FeedbackSolveSpeed, ColumnIds.FeedbackSolveSpeed, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.FeedbackProfessionality, ColumnIds.FeedbackProfessionality, SqlDbType.Int, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // The query computes this as the resolution date plus the section's reopen days;
                // it is NULL while the ticket is unresolved.
                AddDbColumn(Localization.TimeForReopenByUserTo, ColumnIds.TimeForReopenByUserTo, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn(Localization.FeedbackComment, ColumnIds.FeedbackComment, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

                AddDbColumn(Localization.Impact, ColumnIds.Impact, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.Urgency, ColumnIds.Urgency, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

                AddDbColumn(Localization.OpenTimeHours, ColumnIds.nOpenTimeHours, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                AddDbColumn(Localization.OpenTimeWithoutWaitingHours, ColumnIds.nOpenTimeWithoutWaitingHours, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                AddDbColumn(Localization.InternalTarget, ColumnIds.InternalTarget, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.InternalTargetDeadline, ColumnIds.InternalTargetDeadline, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn(Localization.NextAction, ColumnIds.NextAction, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.NextActionDeadline, ColumnIds.NextActionDeadline, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                AddDbColumn(Localization.DeviceCode, ColumnIds.sHdTicketDeviceCode, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.WaitingForRequesterHours, ColumnIds.nWaitingForUserHours, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                AddDbColumn(Localization.WaitedForRequesterHours, ColumnIds.nWaitedForUserHours, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                AddDbColumn(Localization.WaitingForEmail, ColumnIds.sHdTicketWaitingForEmail, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                // Ticket totals are left out in mAct, which shows per-act hours instead.
                if (Mode != ViewMode.mAct && showWorkHours)
                {
                    AddDbColumn(Localization.WorkHours, ColumnIds.nHdTicketWorkHours, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                    AddDbColumn(Localization.TravelHours, ColumnIds.nHdTicketTravelHours, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                    AddDbColumn(Localization.TravelKm, ColumnIds.nHdTicketTravelKm, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
                }
                // The flags are replaced right away to add descending sort and hours-and-minutes
                // display. OrderNullLast is set so rows with no value in this column sort after
                // the others.
                columnNextActionDeadlineHoursLeft = AddDbColumn(Localization.NextActionDeadlineHoursLeft, ColumnIds.NextActionDeadlineHoursLeft, SqlDbType.Float, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                columnNextActionDeadlineHoursLeft.Flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat;
                columnNextActionDeadlineHoursLeft.OrderBy = "NextActionDeadlineHoursLeft";
                columnNextActionDeadlineHoursLeft.OrderNullLast = true;
                AddDbColumn(Localization.SolverPhone, ColumnIds.sHdTicketSolverPersonPhone, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.SolverMobile, ColumnIds.sHdTicketSolverPersonMobile, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.SolverEmail, ColumnIds.sHdTicketSolverPersonEmail, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.SolverOffice, ColumnIds.sHdTicketSolverPersonOffice, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                AddDbColumn(Localization.SolverDepartment, ColumnIds.sHdTicketSolverPersonDepartment, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

                // Sender and recipient detail columns exist only in mAct, where each row is an
                // act.
                if (Mode == ViewMode.mAct)
                {
                    AddDbColumn(Localization.WaitingForUser, ColumnIds.bWaitingForUser, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActToEmail, ColumnIds.sActToEmail, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActCc, ColumnIds.sActCc, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromEmail, ColumnIds.sActFromEmail, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromWorkPosition, ColumnIds.sActFromWorkPosition, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromContact, ColumnIds.mActFromContact, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromOffice, ColumnIds.sActFromOffice, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromMobile, ColumnIds.sActFromMobile, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromDepartment, ColumnIds.sActFromDepartment, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromCompany, ColumnIds.sActFromCompany, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.ActFromPhone, ColumnIds.sActFromPhone, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    AddDbColumn(Localization.CreatedbyPerson, ColumnIds.CreatedbyPerson, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);
                }

                // The SLA pause columns come from vHdTicket. OpenedWithoutSlaPause is open hours
                // minus paused hours: 30 open and 6 paused give 24.
                AddDbColumn(Localization.SlaPausedTotal, ColumnIds.SlaPausedTotal, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                AddDbColumn(Localization.SlaPausedCurrent, ColumnIds.SlaPausedCurrent, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
                AddDbColumn(Localization.OpenedWithoutSlaPause, ColumnIds.OpenedWithoutSlaPause, SqlDbType.Float, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight | ColumnDefinition.EGridListHeaderDataFlag.gccfHoursAndMinutesFormat);
            }

            AddDbColumn(Localization.LastDisplayed, ColumnIds.LastDisplayed, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfSortDesc | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);

            // The flag passed for iHdTicketId is true outside mAct. In mAct it is false here, and
            // iActId receives true further down.
            AddDataColumn("iHdTicketId", Mode != ViewMode.mAct);
            AddDataColumn("dHdTicketDeadline");
            AddDataColumn("dHdTicketRemoved");
            AddDataColumn("dHdTicketResolved");
            AddDataColumn("ClosedDate");
            AddDataColumn("ApprovalId");
            AddDataColumn("PriorityOrder");
            // The query sets HasPriority when the section's ticket type has a column named
            // 'Priority'.
            AddDataColumn("HasPriority");
            // The solver id is attached to the solver portrait column, next to SolverPortraitHash.
            AddDataColumn("liHdTicketSolverPersonId", false, columnPersonSolver, true);
            AddDataColumn("sHdTicketCustomWorkflowUrl");
            AddDataColumn("TicketDisplayed");
            // These three come straight from the read-rights view: SolverTeam, Operator and
            // Solver, in that order.
            AddDataColumn("TicketSolverOrSectionOperatorManagerSolver");
            AddDataColumn("SectionMainSolver");
            AddDataColumn("SectionSolver");
            // The query sets CanBeResolved in three ways. It is 1 for states with behavior 3 or 11
            // while the ticket is unresolved, and 1 for states that can move to all states.
            // Otherwise it counts target states with behavior 3, through an approval state's
            // outcomes or through a direct state relation, so the value can exceed 1.
            AddDataColumn("CanBeResolved");
            AddDataColumn("showRelationsArrow");
            AddDataColumn("relationLevel");
            AddDataColumn("relationParent");
            AddDataColumn("guid");
            AddDataColumn("lintIconId", false, columnObjects);
            // Both columns echo the @TicketMarkBehavior and @HaveAnySectionAnyRole parameters
            // unchanged on every row.
            AddDataColumn("TicketMarkBehavior");
            AddDataColumn("HaveAnySectionAnyRole");

            // Act-only data columns. CustomViewParameters tests these id and date columns, in
            // order, to pick the act link kind for sAct.
            if (Mode == ViewMode.mAct)
            {
                AddDataColumn("sActKind");
                AddDataColumn("liActKindId");
                AddDataColumn("liDocumentActId");
                AddDataColumn("dActRemoved");
                AddDataColumn("hasRightToSeeHTMLDiary");
                AddDataColumn("liActHdTicketApprovalItemId");
                AddDataColumn("iActId", true);
                AddDataColumn("TicketChangeId");
                AddDataColumn("RelationId");
                AddDataColumn("RelationRemoved");
                AddDataColumn("SlaAlertId");
                AddDataColumn("PersonEventDisplayed");
                AddDataColumn("liActFromPersonId", false, columnPersonFrom);
                AddDataColumn("ActPersonFromPortraitHash", false, columnPersonFrom);
                AddDataColumn("TicketNodeId");
                AddDataColumn("TicketNodeRemoved");
                AddDataColumn("TicketTaskId");
                AddDataColumn("TicketTaskRemoved");
                AddDataColumn("TicketTaskCompleted");
            }

            if (Mode == ViewMode.mRelated)
            {
                AddDataColumn("TrId");
            }

            // Custom field columns for tickets, sections and SLAs. The alias in each join
            // condition (CHDT, CSECTION, CSLA) matches the join text that ReplaceQueryMarks
            // inserts once a column with that prefix is visible.
            if (!currentPersonOnlyUser)
            {
                AddCustomColumns("tHdTicketCust", PrefixTicket, "", "", "CHDT.[liHdTicketId] = HDT.[iHdTicketId]");
                AddCustomColumns("tHdSectionCust", PrefixSection, Localization.Service, "", "CSECTION.[liHdSectionId] = HDS.[iHdSectionId]");                
                AddCustomColumns("tSlaCust", PrefixSla, Localization.SLA, "", "CSLA.[liSlaId] = SLA.[iSlaId]");
            }

            // Requester, organization and solver custom fields require the contacts reader or
            // contact manager role. Their CPUSER, CUSERACCOUNT and CPSOLVER aliases match the
            // joins in ReplaceQueryMarks.
            if (PersonPrincipal.CurrentPerson.IsContactsReader() || PersonPrincipal.CurrentPerson.IsContactManager())
            {
                AddCustomColumns("tPersonCust", PrefixUser, Localization.Requester, "", "CPUSER.[liPersonId] = HDT.[liHdTicketUserPersonId]");
                AddCustomColumns("tAccountCust", PrefixUserAccount, Localization.Organization, "", "CUSERACCOUNT.[liAccountId] = PUSER.[liAccountId]");
                AddCustomColumns("tPersonCust", PrefixSolver, Localization.Solver, "", "CPSOLVER.[liPersonId] = HDT.[liHdTicketSolverPersonId]");
            }

            // Inputs for the icon, status, alert, participant and portrait cells in
            // CustomViewParameters.
            AddDataColumn("NextActionDeadlineHoursLeft");
            AddDataColumn("IsSlaPaused");
            AddDataColumn("TicketStatusOrder");
            AddDataColumn("IsInApprovalStatus");
            AddDataColumn("TicketAlertSeverityId");
            AddDataColumn("TicketAlert");
            AddDataColumn("RequestParticipantCount");
            AddDataColumn("liHdTicketUserPersonId", false, columnPersonUser);
            AddDataColumn("RequestedForPersonId", false, columnPersonRequestedFor);
            AddDataColumn("RequestedForPersonPortraitHash", false, columnPersonRequestedFor, true);
            if (ViewOptions.AllowedUnreadTicketsCount > 0)
            {
                // The window functions run over the whole result: the row count minus the sum of
                // TicketDisplayed, with NULL counted as read. For 10 rows, 3 at 0, 2 NULL and 5 at
                // 1, the sum is 7 and the unread count is 3.
                AddDataColumn("UnreadTicketsCount").Expression = "count(iHdTicketId) over() - sum(cast(ISNULL(TicketDisplayed, 1) as int)) over()";
            }
            #endregion
        }

        /// <summary>
        /// Fallback sort: ascending ticket id.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return "iHdTicketId ASC";
        }

        /// <summary>
        /// Dispatches a grid callback by name to a response object and runs it. The optimize
        /// property is read once per call and chooses between the Optimized and plain classes for
        /// select, relations and unread counts; refreshRowOnly has only one class. A null model or
        /// an unknown callback name leaves response null, and that null is returned; the ! only
        /// silences the nullable warning.
        /// </summary>
        public async override Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
        {
            CallbackResponse? response = null;
            if (model != null)
            {
                bool optimize = DbProperty.WebApp_TicketsGrid_Optimize;
                switch (model.callback)
                {
                    case "select":
                        response = optimize
                            ? new OptimizedTicketsSelectResponse(model, this)
                            : new TicketsSelectResponse(model, this);
                        await response.ExecuteAsync();
                        break;

                    case "refreshRowOnly":
                        response = new RefreshRowOnlyCallbackResponse(model, this);
                        await response.ExecuteAsync();
                        break;

                    case "expandTicketRelations":
                        response = optimize
                            ? new OptimizedGetTicketRelationsCallbackResponse(model, this)
                            : new GetTicketRelationsCallbackResponse(model, this);
                        await response.ExecuteAsync();
                        break;

                    // UpdateOnlyActiveView takes DocumentIsHidden, which only the additionalData
                    // constructor can set. A grid built any other way always passes false.
                    case "unreadTicketsCount":
                        if (optimize)
                        {
                            response = new OptimizedUnreadTicketsCountsCallbackResponse(model, this)
                            {
                                UpdateOnlyActiveView = DocumentIsHidden
                            };
                        }
                        else
                        {
                            response = new UnreadTicketsCountsCallbackResponse(model, this)
                            {
                                UpdateOnlyActiveView = DocumentIsHidden
                            };
                        }
                        await response.ExecuteAsync();
                        break;
                }

            }
            return response!;
        }

        /// <summary>
        /// Makes the same choice as the select callback. With a model, the response is built from
        /// it, and the plain class's model constructor also updates the table view settings.
        /// Without a model, the response is built from the grid alone.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel? model)
        {
            if (model != null)
            {
                return DbProperty.WebApp_TicketsGrid_Optimize
                    ? new OptimizedTicketsSelectResponse(model, this)
                    : new TicketsSelectResponse(model, this);
            }

            return DbProperty.WebApp_TicketsGrid_Optimize
                ? new OptimizedTicketsSelectResponse(this)
                : new TicketsSelectResponse(this);
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// Fills the placeholders that FormatQuery leaves in the SQL. Relation placeholders go to
        /// RelationsStaticModel, with relation browsing on only while the view browses relations
        /// and tiles are not shown. Each custom-field placeholder becomes its join when the active
        /// view shows a custom column with the matching prefix, and an empty string otherwise, so
        /// hidden custom fields add no joins.
        /// </summary>
        public string ReplaceQueryMarks(string orig)
        {
            string query = RelationsStaticModel.ReplaceRelationsMarksInQuery(orig,
                ActiveView.RelationsBrowsing && DisplayOptions.ShowTiles != true,
                RelationsStaticModel.RelationsColumnsVisible(ActiveView));

            // The ticket custom table is LEFT joined when OptimizeGrids is on and INNER joined
            // otherwise. An INNER join keeps only tickets that have a row in tHdTicketCust.
            query = query.Replace("[$tHdTicketCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixTicket)
                ? (DbProperty.OptimizeGrids ? "LEFT" : "INNER") + " JOIN tHdTicketCust AS CHDT WITH (NOLOCK) ON CHDT.liHdTicketId = HDT.iHdTicketId"
                : "");
            // CPUSER, CSECTION and CSLA are INNER joins, so while one of their columns is visible,
            // tickets without a custom row for their requester, section or SLA drop out. CPSOLVER
            // and CUSERACCOUNT are LEFT joins and keep such tickets.
            query = query.Replace("[$tPersonCust_CPUSER_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixUser)
                ? "INNER JOIN tPersonCust AS CPUSER ON CPUSER.liPersonId = HDT.liHdTicketUserPersonId"
                : "");
            query = query.Replace("[$tPersonCust_CPSOLVER_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixSolver)
                ? "LEFT JOIN tPersonCust AS CPSOLVER ON CPSOLVER.liPersonId = HDT.liHdTicketSolverPersonId"
                : "");
            // This join reads PUSER, so its placeholder has to stay after the PUSER join in the
            // query text.
            query = query.Replace("[$tAccountCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixUserAccount)
                ? "LEFT JOIN tAccountCust CUSERACCOUNT ON PUSER.liAccountId = CUSERACCOUNT.liAccountId"
                : "");
            query = query.Replace("[$tHdSectionCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixSection)
                ? "INNER JOIN tHdSectionCust CSECTION ON HDS.iHdSectionId = CSECTION.liHdSectionId"
                : "");
            query = query.Replace("[$tSlaCust_join$]", ActiveView.IsAnyCustomColumnVisible(PrefixSla)
                ? "INNER JOIN tSlaCust CSLA ON SLA.iSlaId = CSLA.liSlaId"
                : "");
            return query;
        }

        /// <summary>
        /// Select response that builds the ticket query. Subclasses can change the FROM source, add
        /// select columns or replace the archive filter through the three virtual hooks. The grid
        /// name decides whether requester or node filters are added, and TicketId narrows the
        /// result to one ticket.
        /// </summary>
        public class TicketsSelectResponse : SelectCallbackResponse
        {
            /// <summary>
            /// The returned text is inserted right after the last select column, which has no
            /// trailing comma. Non-empty text must therefore start with its own comma.
            /// </summary>
            protected virtual string GetAdditionalSelectColumns()
            {
                return "";
            }

            /// <summary>
            /// Every join and condition in the query refers to the alias HDT, so a replacement
            /// source has to keep that alias.
            /// </summary>
            protected virtual string GetFromPart()
            {
                return "tHdTicket AS HDT";
            }

            protected virtual string GetAdditionalFilters()
            {
                return "AND (((HDT.ClosedDate > DATEADD(MONTH, -@archiveMonths, GETUTCDATE())) OR HDT.ClosedDate IS NULL) OR (@archiveBit = 1))";
            }

            public TicketsSelectResponse(TicketsGrid grid) : base(grid)
            {
            }

            /// <summary>
            /// Once the base response is set up, the table view settings are updated from the
            /// incoming model.
            /// </summary>
            public TicketsSelectResponse(CallbackModel model, TicketsGrid grid) : base(model, grid)
            {
                TableViewSettings.UpdateSettings(model, grid);
            }

            public int? TicketId { get; set; }

            protected override void FormatQuery()
            {
                // dHdTicketDeadline is NULL while the SLA is paused, and the shifted deadline
                // while SlaPause is set. NextActionDeadlineHoursLeft adds the stored opening-hours
                // total to what is left of the current opening window. A datetime difference cast
                // to FLOAT is in days, so multiplying by 24.0 turns a quarter day into 6 hours,
                // and paused hours are added when SlaPause is set. Without OptimizeGrids, the
                // INNER joins also drop tickets lacking a section, SLA, state, requester or
                // requested-for person row.
                _query = $@"select 
    HDT.iHdTicketId,
	HDT.sHdTicket,
	HDT.mHdTicketNotice,
	HDT.liHdTicketUserPersonId,
	HDT.dHdTicket,
	CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
        WHEN vHdTicket.SlaPause = 1 THEN HDT.ShiftedDeadline
		ELSE HDT.dHdTicketDeadline END AS dHdTicketDeadline,
    TSL.TicketState,
    TS.[Order] as TicketStatusOrder,
    TS.IsApprovalState IsInApprovalStatus,
    HasPriority = CAST(CASE WHEN PriorityTTC.TicketTypeId IS NOT NULL THEN 1 ELSE 0 END AS BIT),
	HDT.sHdTicketGroup,
	HDT.liHdTicketSolverPersonId,
	HDT.dHdTicketReceived,
	HDT.dHdTicketResolved,
    HDT.ClosedDate,
	HDT.dHdTicketRemoved,
	HDT.sHdTicketDeviceCode,
	HDT.sHdTicketUser,
	HDT.sHdTicketUserEmail,
	HDT.UserEmail2,
	HDT.sHdTicketUserPhone,
	HDT.UserPhone2,
	HDT.sHdTicketUserMobile,
	HDT.sHdTicketUserOffice,
	HDT.sHdTicketUserCompany,
	HDT.sHdTicketUserDepartment,
	HDT.sHdTicketUserWorkPosition,
	HDT.mHdTicketUserContact,
    HDT.sHdTicketMessageTag,
    HDT.sHdTicket sHdTicketForTiles,
	PRI.ColumnValueShort [Priority],
	PRIO.nOrder PriorityOrder,
	HDT.iHdTicketSolverOrder,
	HDT.sHdTicketWaitingForEmail,
	HDT.ApprovalId,
    FG.ColumnValue AS FeedbackGeneral,
    FSS.ColumnValue AS FeedbackSolveSpeed,
	FE.ColumnValue AS FeedbackExpertise,
	FP.ColumnValue AS FeedbackProfessionality,
	HDT.FeedbackComment,
    PTD.LastDisplayed,
    CASE WHEN @TicketMarkBehavior = 0 THEN NULL
         WHEN @TicketMarkBehavior = 1 OR @TicketMarkBehavior is null THEN 
              CASE WHEN (HDT.dHdTicketRemoved is null and HDT.ApprovalId is null and HDT.dHdTicketResolved is null and 
                         ((rights.Operator = 1 and HDT.liHdTicketSolverPersonId is null) or HDT.liHdTicketSolverPersonId=@curPersonId
                            or (HDT.liHdTicketSolverPersonId is null and HDT.SolverGroupRoleId is not null and exists(select top 1 1 from tRolePerson where liRolePersonPersonId = @curPersonId and liRolePersonRoleId = HDT.SolverGroupRoleId))
                         ))
                         OR AA.liApprovalAuthorityPersonId IS NOT NULL OR SBSCRBR.PersonId IS NOT NULL OR HDT.liHdTicketUserPersonId = @curPersonId 
                         OR EXISTS(SELECT TOP 1 PersonId FROM TicketRequestParticipant where TicketId = HDT.iHdTicketId and PersonId = @curPersonId) THEN ~ISNULL(PTD.EventsNotDisplayed,1)
                   ELSE NULL
              END
         ELSE ~ISNULL(PTD.EventsNotDisplayed,1)
    END AS TicketDisplayed,
    TicketMarkBehavior = @TicketMarkBehavior,
    HaveAnySectionAnyRole = @HaveAnySectionAnyRole,
	case when iHdTicketSolverOrder is null then 1 else 0 end as iHdTicketSolverOrderAux,
	HDSL.HdSection AS sHdTicketHdSection,
    HDS.LibraryIconId SectionIconId,
    HDS.TileColor,
    HDS.TileType,
	HDS.sHdSectionHdTicketCustomWorkflowUrl AS sHdTicketCustomWorkflowUrl,
	sTopSection =
		CASE WHEN CHARINDEX('/',HDSL.HdSection) >= 1 THEN
			LEFT(HDSL.HdSection, (CHARINDEX('/', HDSL.HdSection) - 1))
		ELSE 
			HDSL.HdSection
		END,
	SLAL.Sla AS sHdTicketSla,
	PUSER.sPerson AS sHdTicketUserPerson,
    PUSER.PersonPortraitHash AS PersonPortraitHash,
	PUSER.sPersonPhone AS sHdTicketUserPersonPhone,
	PUSER.sPersonMobile AS sHdTicketUserPersonMobile,
	PUSER.sPersonEmail AS sHdTicketUserPersonEmail,
	PUSER.sPersonOffice AS sHdTicketUserPersonOffice,
	PUSER.sPersonDepartment AS sHdTicketUserPersonDepartment,
	PSOLVER.sPerson AS sHdTicketSolverPerson,
    PSOLVER.PersonPortraitHash AS SolverPortraitHash,
	PSOLVER.sPersonPhone AS sHdTicketSolverPersonPhone,
	PSOLVER.sPersonMobile AS sHdTicketSolverPersonMobile,
	PSOLVER.sPersonEmail AS sHdTicketSolverPersonEmail,
	PSOLVER.sPersonOffice AS sHdTicketSolverPersonOffice,
	PSOLVER.sPersonDepartment AS sHdTicketSolverPersonDepartment,
    RSOLVERGROUP.sRole AS SolverGroup,
	ASTART.mActNotice AS mHdTicketStartingActNotice,
	WorkHours as nHdTicketWorkHours,
	TravelHours as nHdTicketTravelHours,
	TravelKm as nHdTicketTravelKm,
	C.LocalizedText + ' ' + N.txtName + (case when TNMIN.cnt < 2 then '' else ';...(+' + CAST(TNMIN.cnt - 1 as nvarchar(8)) + ')' end) as Objects,
    N.lintIconId,
	UA.sAccount sUserAccount,
    HDT.InternalTarget,
    HDT.InternalTargetDeadline,
    NextAction = CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN HDT.InternalTarget
                      WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.Title
                      WHEN vHdTicket.IsSlaPaused = 1 AND HDT.FirstReactionActId IS NOT NULL AND HDT.InternalTarget IS NOT NULL THEN HDT.InternalTarget
                      ELSE NextActionValue.String END,
	CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND vHdTicket.IsNextActionCurrentTask = 0 AND NextActionValue.String IS NULL THEN NULL
         WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN HDT.InternalTargetDeadline
         WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.DueDate
         WHEN vHdTicket.IsSlaPaused = 1 AND HDT.FirstReactionActId IS NOT NULL AND HDT.InternalTargetDeadline IS NOT NULL THEN HDT.InternalTargetDeadline
         WHEN vHdTicket.IsSlaPaused = 1 THEN NULL
         WHEN vHdTicket.SlaPause = 1 AND (SLA.nSlaReactionHours IS NULL OR HDT.FirstReactionActId IS NOT NULL) THEN HDT.ShiftedDeadline
         WHEN vHdTicket.SlaPause = 1 AND (SLA.nSlaReactionHours IS NOT NULL OR HDT.FirstReactionActId IS NULL) THEN HDT.ShiftedFirstReactionDeadline
		 ELSE HDT.NextActionDeadline END AS NextActionDeadline,
	ROUND(nWaitingForUserHours, 2) AS nWaitingForUserHours,
	ROUND(nWaitedForUserHours, 2) AS nWaitedForUserHours,
	ROUND(nOpenTimeHours, 2) AS nOpenTimeHours,
	ROUND(nOpenTimeWithoutWaitingHours, 2) AS nOpenTimeWithoutWaitingHours,
	'' AS sHdTicketIcon,
    CAST (CASE WHEN SBSCRBR.PersonId IS NULL THEN 0 ELSE 1 END AS BIT) Subscriber,
	CASE 
	    WHEN HDT.dHdTicketResolved IS NULL
    THEN 
	    CASE
            WHEN vHdTicket.IsSlaPaused = 1
        THEN
            12
        ELSE
            CASE 
		        WHEN GETUTCDATE()>CASE WHEN vHdTicket.SlaPause = 1 AND (SLA.nSlaReactionHours IS NULL OR HDT.FirstReactionActId IS NOT NULL) THEN HDT.ShiftedDeadline ELSE HDT.NextActionDeadline END
		        THEN 
			        1 
		        ELSE 
			        CASE 
				        WHEN HDT.dHdTicketDeadline IS NULL AND HDT.liHdTicketSolverPersonId IS NULL 
			        THEN 
				        2 
			        ELSE 
				        CASE 
					        WHEN HDT.liHdTicketSolverPersonId IS NULL 
				        THEN 
					        3 
				        ELSE 
					        CASE 
						        WHEN HDT.dHdTicketDeadline IS NULL 
					        THEN 
						        4 
					        ELSE 
						        9 
					        END 
				        END 
			        END
		        END
	        END
    ELSE 
	    CASE 
			WHEN HDT.ClosedDate IS NULL
		THEN
			10                           
		ELSE
			11
		END
    END AS iIconOrder,
	HDT.LastActionDate AS dHdTicketLastAct,
    TT.TicketType as Process,
	cast(IMP.ColumnValue as nvarchar(32)) Impact,
	cast(URG.ColumnValue as nvarchar(32)) Urgency,
	[$Relations_select$]
    null as RelationName,
	[$Relations_browsing$]
	CanBeResolved = CASE WHEN TS.TicketStateBehaviorId = 3 OR TS.TicketStateBehaviorId = 11
		THEN
			CASE WHEN (HDT.dHdTicketResolved IS NULL)
				THEN 1
				ELSE 0
			END
		ELSE 
			CASE WHEN TS.TransitToAllStates = 1
				THEN 1
				ELSE
					CASE WHEN TS.IsApprovalState = 1
						THEN 
							(SELECT COUNT(TS2.id) AS count 
								FROM TicketState TS2 
								WHERE 
									TS2.id in (TS.OnApprovalStateId, TS.OnRejectedStateId, TS.OnCanceledStateId, TS.OnExpiredStateId) 
									AND TS2.TicketStateBehaviorId = 3 AND TS2.Removed IS NULL
							)
						ELSE
							(SELECT COUNT(TSR2.id) AS count 
								FROM TicketStateRelation TSR2 
								WHERE 
									TSR2.BeginTicketStateId = TS.id 
									AND TSR2.EndTicketStateId = (SELECT TS3.id 
																	FROM TicketState TS3 
																	WHERE 
																		TS3.TicketTypeId = TS.TicketTypeId 
																		AND TS3.TicketStateBehaviorId = 3 AND TS3.Removed IS NULL)
							)
					END
			END
	END,
	DATEADD(dd, HDS.nHdSectionUserReopenDays, HDT.dHdTicketResolved) as TimeForReopenByUserTo,
	RelatedAccount = ISNULL((CASE WHEN EXISTS (SELECT id FROM TicketTypeColumn TTC INNER JOIN tColumn C ON C.iColumnId = TTC.ColumnId AND C.sColumn = 'RelatedAccountId' WHERE HDS.TicketTypeId = TTC.TicketTypeId)
				THEN TA.sAccount
				ELSE												
					CASE WHEN
							(HDT.liHdTicketUserPersonId  IS NULL) OR (PUSER.bPersonGuest = 1) OR (PUSER.bPersonShared = 1)															
							THEN HDT.sHdTicketUserCompany
							ELSE UA.sAccount
					END
	END),''),
	@curPersonId as iCurrentPersonId,
    cast(case when HDT.dHdTicketRemoved is null  
		and HDT.dHdTicketResolved is null 
		and ((rights.Operator = 1 and HDT.liHdTicketSolverPersonId is null and HDT.SolverGroupRoleId is null) 
			or (HDT.liHdTicketSolverPersonId=@curPersonId) 
            or (HDT.SolverGroupRoleId is not null 
                and exists(
                    select top 1 1 from tRolePerson where liRolePersonPersonId = @curPersonId 
                    and liRolePersonRoleId = HDT.SolverGroupRoleId
                )
                and (HDT.liHdTicketSolverPersonId is null or HDT.liHdTicketSolverPersonId=@curPersonId)
            )
        ) 
    then 1 else 0 end as bit) ToSolve, 
    rights.Operator SectionMainSolver,
    cast(case WHEN (HDT.liHdTicketUserPersonId = @curPersonId OR TRP.PersonId IS NOT NULL) then 1 else 0 END as bit) TicketPersonOrRequestParticipant,
    RPP.sPerson as RequestParticipantName,
    RP.ParticipantCount as RequestParticipantCount,    
    rights.Solver SectionSolver,
    rights.SolverTeam TicketSolverOrSectionOperatorManagerSolver,                  
	NextActionDeadlineHoursLeft = 
        CASE 
            WHEN vHdTicket.IsNextActionInternalTarget = 1 OR vHdTicket.IsNextActionCurrentTask = 1 THEN 
                HDT.SumOfAllOpeningHoursIntervalsToCurrentTarget +
                CAST(
                    CASE 
                        WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()
                        WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
                        ELSE 0
                    END AS FLOAT
                ) * 24.0
            WHEN vHdTicket.IsSlaPaused = 1 AND HDT.FirstReactionActId IS NOT NULL AND (HDT.InternalTargetDeadline IS NOT NULL OR ttask.DueDate IS NOT NULL) THEN 
                DATEDIFF(MINUTE, GETUTCDATE(), IIF(HDT.InternalTargetDeadline IS NOT NULL AND (ttask.DueDate IS NULL OR HDT.InternalTargetDeadline < ttask.DueDate), HDT.InternalTargetDeadline, ttask.DueDate)) / 60.0
            ELSE 
                CASE 
                    WHEN HDT.NextActionDeadline IS NOT NULL THEN 
                        HDT.SumOfAllOpeningHoursIntervalsToCurrentTarget +
                        CAST(
                            CASE 
                                WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()
                                WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
                                ELSE 0
                            END AS FLOAT
                        ) * 24.0 + 
                        CASE WHEN SlaPause = 1 THEN ISNULL(HDT.SlaPausedHours,0) + ISNULL(SlaPausingHours,0) ELSE 0 END
                    ELSE NULL
                END
        END,
    CAST (vHdTicket.IsSlaPaused AS BIT) IsSlaPaused,
    ToApprove = CAST(CASE WHEN AA.liApprovalAuthorityPersonId IS NULL THEN 0 ELSE 1 END as bit),
    vHdTicket.SlaPausingHours as SlaPausedCurrent,
    vHdTicket.SlaPausedHours as SlaPausedTotal,
    vHdTicket.nOpenTimeHours - vHdTicket.SlaPausedHours as OpenedWithoutSlaPause,
    SAK.sActKind as StartingActKind,
    CASE WHEN TALE.Param1 IS NULL THEN TATL.MsgTemplateNoParams ELSE REPLACE(TATL.MsgTemplateParam1, '$1', TALE.Param1) END as TicketAlert,
    TALE.SeverityId TicketAlertSeverityId,
    TASL.TicketAlertSeverity,
    RFP.iPersonId as RequestedForPersonId,
    case when RequestedForPersonId != (SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonGuest = 1) then RFP.sPerson else HDT.sHdTicketUser end as RequestedForName,
    RFP.PersonPortraitHash as RequestedForPersonPortraitHash,
    TTT.id as TicketTagTypeId,    
    TTT.Color as TicketTagTypeColor,
    TTTL.Name as TicketTagTypeName
	{SelectCustomColumns()}
    {GetAdditionalSelectColumns()}
from 
    {GetFromPart()}
    {(DbProperty.OptimizeGrids ? @"
	LEFT JOIN vHdTicket ON vHdTicket.liHdTicketId = HDT.iHdTicketId
	LEFT JOIN tHdSection HDS on HDS.iHdSectionId=HDT.liHdTicketHdSectionId
	LEFT JOIN tSla SLA on SLA.iSlaId=HDT.liHdTicketSlaId
    LEFT JOIN TicketState TS on TS.id = HDT.TicketStateId
	LEFT JOIN tPerson AS PUSER ON PUSER.iPersonId=HDT.liHdTicketUserPersonId
    LEFT JOIN tPerson AS RFP ON RFP.iPersonId = HDT.RequestedForPersonId" : @"
    INNER JOIN vHdTicketPersonRead rights WITH (NOLOCK) on rights.liHdTicketId=HDT.iHdTicketId and rights.liPersonId=@curPersonId
	INNER JOIN vHdTicket ON vHdTicket.liHdTicketId = HDT.iHdTicketId
	INNER JOIN tHdSection HDS on HDS.iHdSectionId=HDT.liHdTicketHdSectionId
	INNER JOIN tSla SLA on SLA.iSlaId=HDT.liHdTicketSlaId
    INNER JOIN TicketState TS on TS.id = HDT.TicketStateId
	INNER JOIN tPerson AS PUSER ON PUSER.iPersonId=HDT.liHdTicketUserPersonId
    INNER JOIN tPerson AS RFP ON RFP.iPersonId = HDT.RequestedForPersonId
    ")}
    [$tHdTicketCust_join$]	
	[$tPersonCust_CPUSER_join$]
	[$tHdSectionCust_join$]
	[$tSlaCust_join$]
	LEFT JOIN tPerson AS PSOLVER ON PSOLVER.iPersonId=HDT.liHdTicketSolverPersonId
    LEFT JOIN tRole AS RSOLVERGROUP ON RSOLVERGROUP.iRoleId=HDT.SolverGroupRoleId
	LEFT JOIN HdSectionLoc HDSL on HDSL.HdSectionId=HDS.iHdSectionId and HDSL.LocaleId=@iLocaleId
	LEFT JOIN SlaLoc SLAL on SLAL.SlaId=SLA.iSlaId and SLAL.LocaleId=@iLocaleId
	LEFT JOIN TicketTypeLoc TT on TT.TicketTypeId=HDS.TicketTypeId AND TT.LocaleId=@iLocaleId
	LEFT JOIN TicketStateLoc TSL on TSL.TicketStateId = HDT.TicketStateId and TSL.LocaleId = @iLocaleId
	LEFT JOIN (
		SELECT DISTINCT TTC.TicketTypeId
		FROM TicketTypeColumn TTC
		INNER JOIN tColumn C ON C.iColumnId = TTC.ColumnId
		WHERE C.sColumn = 'Priority'
	) PriorityTTC ON PriorityTTC.TicketTypeId = HDS.TicketTypeId
    LEFT JOIN Subscriber AS SBSCRBR ON SBSCRBR.TicketId = HDT.iHdTicketId AND SBSCRBR.PersonId = @curPersonId
	LEFT JOIN ColumnValueLoc PRI on PRI.ColumnValueId=HDT.Priority AND PRI.LocaleId=@iLocaleId
	LEFT JOIN tColumnValue PRIO on PRIO.iColumnValueId=HDT.Priority
	LEFT JOIN ColumnValueLoc IMP on IMP.ColumnValueId=HDT.Impact AND IMP.LocaleId=@iLocaleId
	LEFT JOIN ColumnValueLoc URG on URG.ColumnValueId=HDT.Urgency AND URG.LocaleId=@iLocaleId
    [$Relations_join$]
	LEFT JOIN TicketRequestParticipant TRP on TRP.TicketId = HDT.iHdTicketId and TRP.PersonId = @curPersonId
	LEFT JOIN vRequestParticipant RP on RP.TicketId = HDT.iHdTicketId
	LEFT JOIN tPerson RPP on RPP.iPersonId = RP.FirstParticipantPersonId and RP.ParticipantCount = 1
	[$tPersonCust_CPSOLVER_join$]
	LEFT JOIN tAccount UA ON UA.iAccountId = PUSER.liAccountId
    LEFT JOIN tAccount TA ON TA.iAccountId = HDT.RelatedAccountId
	[$tAccountCust_join$]
	LEFT JOIN tAct AS ASTART ON ASTART.iActId=HDT.liHdTicketStartingActId
    LEFT JOIN tActKind AS SAK ON ASTART.liActKindId = SAK.iActKindId
    LEFT JOIN ColumnValueLoc FG ON HDT.FeedbackGeneral = FG.ColumnValueId AND FG.LocaleId=@iLocaleId
    LEFT JOIN ColumnValueLoc FSS ON HDT.FeedbackSolveSpeed = FSS.ColumnValueId AND FSS.LocaleId=@iLocaleId
    LEFT JOIN ColumnValueLoc FE ON HDT.FeedbackExpertise = FE.ColumnValueId AND FE.LocaleId=@iLocaleId
    LEFT JOIN ColumnValueLoc FP ON HDT.FeedbackProfessionality = FP.ColumnValueId AND FP.LocaleId=@iLocaleId
    LEFT JOIN PersonTicketDisplay AS PTD ON PTD.TicketId = HDT.iHdTicketId AND PTD.PersonId = @curPersonId    
	LEFT JOIN vApprovalAuthority AA WITH (NOLOCK) ON NOT HDT.ApprovalId IS NULL AND AA.liApprovalAuthorityHdTicketId=HDT.iHdTicketId AND AA.liApprovalAuthorityPersonId=@curPersonId
    LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId=@iLocaleId
    LEFT JOIN TicketAlert TALE ON TALE.id = HDT.TopTicketAlertId
    LEFT JOIN TicketAlertTypeLoc TATL ON TATL.TicketAlertTypeId = TALE.TicketAlertTypeId AND TATL.LocaleId=@iLocaleId
    LEFT JOIN TicketAlertSeverityLoc TASL ON TASL.TicketAlertSeverityId = TALE.SeverityId AND TASL.LocaleId=@iLocaleId
	LEFT JOIN tOpeningHours ON SLA.liOpeningHoursId = tOpeningHours.iOpeningHoursId
    LEFT JOIN TicketTag TAG ON TAG.TicketId = HDT.iHdTicketId and TAG.PersonId = @curPersonId
    LEFT JOIN TicketTagType TTT ON TTT.id = TAG.TicketTagTypeId
    LEFT JOIN TicketTagTypeLoc TTTL ON TTTL.TicketTagTypeId = TTT.id and TTTL.LocaleId = @iLocaleId
    LEFT JOIN (select min(id) id, TicketId, count(id) cnt from TicketNode where Removed is null group by TicketId) TNMIN ON TNMIN.TicketId = HDT.iHdTicketId
	LEFT JOIN TicketNode TNMIN2 on TNMIN.id = TNMIN2.id
	LEFT JOIN tblNode N on TNMIN2.NodeId = N.intNodeId
	LEFT JOIN vClassLoc C on N.lintClassId = C.lintClassId and C.ClassLocaleId = @iLocaleId
	LEFT JOIN TicketTask ttask on ttask.TicketId = HDT.iHdTicketId AND ttask.IsCurrent = 1
    {RelatedToNodeGridJoin()}
    {RequesterTicketsGridJoinParticipants()}
    {(DbProperty.OptimizeGrids ? @"    
    LEFT JOIN vHdTicketPersonRead rights WITH (NOLOCK) on rights.liHdTicketId=HDT.iHdTicketId and rights.liPersonId=@curPersonId
    " : string.Empty)}
    WHERE {(DbProperty.OptimizeGrids ? "rights.liHdTicketId is not null AND" : "")} 
    {SpecificTicketGridCondition()} {RequesterTicketsGridCondition()} {RelatedToNodeGridCondition()}
    (HDT.dHdTicketRemoved IS NULL OR @showRemoved=1)     
    {GetAdditionalFilters()}";

                // The relation and custom-join placeholders are resolved only here, by the grid.
                // Both constructors take a TicketsGrid, so the cast holds.
                _query = ((TicketsGrid)_grid).ReplaceQueryMarks(_query);

                // @curPersonId drives the rights joins, TicketDisplayed, ToSolve, subscriptions,
                // tags, participants and approvals, so every row reflects the signed-in person.
                _whereParameters.Add("curPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                // @showRemoved = 1 lifts the dHdTicketRemoved IS NULL condition.
                _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
                // @iLocaleId picks the language row in every localization join. Those joins are
                // LEFT joins, so a missing translation leaves the text NULL rather than dropping
                // the ticket.
                _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                // Decides how TicketDisplayed is computed, following the TicketMarkBehavior
                // values.
                _whereParameters.Add("TicketMarkBehavior", CurrentUserSettings.TicketMarkBehavior.Value, DbType.Int32);
                _whereParameters.Add("HaveAnySectionAnyRole", PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole(), DbType.Boolean);

                // Stores the configured number of request archive months on the response.
                _archiveMonths = DbProperty.ServiceDesk_RequestArchiveMonths;
            }

            /// <summary>
            /// Returns the single-ticket condition when TicketId has a value and nothing otherwise.
            /// The trailing AND lets the next condition follow.
            /// </summary>
            private string SpecificTicketGridCondition()
            {
                if (!TicketId.HasValue)
                {
                    return "";
                }
                else
                {
                    return "HDT.iHdTicketId = @ticketId AND";
                }
            }

            private string RequesterTicketsGridCondition()
            {
                if (!_grid.Name.Equals("WebApp\\RequesterTicketsGrid"))
                {
                    return "";
                }
                else
                {
                    return "(liHdTicketUserPersonId = @RequesterId OR TRPP.PersonId = @RequesterId) AND";
                }
            }

            /// <summary>
            /// A LEFT join, so tickets without that participant still reach the WHERE test, where
            /// the requester column can match instead.
            /// </summary>
            private string RequesterTicketsGridJoinParticipants()
            {
                if (!_grid.Name.Equals("WebApp\\RequesterTicketsGrid"))
                {
                    return "";
                }
                else
                {
                    return @"LEFT JOIN TicketRequestParticipant TRPP on TRPP.TicketId = HDT.iHdTicketId AND TRPP.PersonId = @RequesterId";
                }
            }

            private string RelatedToNodeGridCondition()
            {
                if (!_grid.Name.Equals("Console\\HdTicketListCtrl_TicketsRelatedToNode"))
                {
                    return "";
                }
                else
                {
                    return @"TN.NodeId = @ObjectId AND TN.Removed IS NULL AND";
                }
            }

            /// <summary>
            /// Written as a LEFT join, but the WHERE condition on TN.NodeId rejects rows without a
            /// node link, so for this grid it acts like an inner join.
            /// </summary>
            private string RelatedToNodeGridJoin()
            {
                if (!_grid.Name.Equals("Console\\HdTicketListCtrl_TicketsRelatedToNode"))
                {
                    return "";
                }
                else
                {
                    return @"LEFT JOIN TicketNode TN on TN.TicketId = HDT.iHdTicketId";
                }
            }
        }
    }
}
