/*
 * Abstract base for the data grids: it declares columns, loads and saves each person's grid layout
 * (views, tree state and refresh settings) as encoded XML in the ProfileValue table, and routes
 * client callbacks to response objects. A subclass supplies the initial profile value, the columns
 * and the select response, and the constructor registers the instance with GridFactory and sets
 * flags from the grid name. LoadState reads the person's stored profile, decodes it with
 * GetStateString, parses the views and then merges cached shared views, falling back to
 * LoadDefaultState when no profile exists or parsing fails. SaveState serializes views through
 * CreateStateStringXML, encodes them with CreateProfileValue and writes them in one transaction.
 * ViewsById indexes views by id and is kept in step with Views and PersistentViews, while
 * AnalyzeInExcel turns Data and the active view's visible columns into an xlsx table.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Service.Common;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using static Mimerex.WebApp.Models.Database.tPerson;

namespace Mimerex.WebApp.Models.Grid
{
  public abstract partial class WebGrid
  {
    /// <summary>The first part of the administration grids' profile names ("Admin\\...").</summary>
    public const string ADMIN_GRIDSTATE_CN = "Admin";
    /// <summary>The database column of a selection checkbox column: it has none.</summary>
    public const string CHECKBOX_SELECT = "";
    /// <summary>The folder of the grid cell views.</summary>
    public const string GridViewsPath = "~/Views/Shared/Grid/Cells/";
    public const string PrefixTicket = "CHDT";
    public const string PrefixUser = "CPUSER";
    public const string PrefixUserAccount = "CUSERACCOUNT";
    public const string PrefixSolver = "CPSOLVER";
    public const string PrefixSection = "CSECTION";
    public const string PrefixSla = "CSLA";
    public const string PrefixLicense = "CLICHIST";
    public const string PrefixProduct = "CPC";
    public const string PrefixNodeRelation = "CNR";

    /// <summary>
    /// FullName picks its layout-path prefix from this value: AM gets one prefix, and SD (or any
    /// other value) gets the other.
    /// </summary>
    public enum GridProfileType
    {
      SD = 0,
      AM = 1,
    }

    /// <summary>
    /// With Default, LoadSelected returns at once and SelectedKeyValues keeps whatever it already
    /// held. Single and Multi read the selection from the request.
    /// </summary>
    public enum SelectMode
    {
      Default = 0,
      Single = 1,
      Multi = 2,
    }

    /// <summary>
    /// AllowRelationsBrowsing and AllowedUnreadTicketsCount reach the client through WebOptions. A
    /// positive AllowedUnreadTicketsCount is also what lets SetUnreadTicketCountCache run at all.
    /// </summary>
    public class TableViewOptions
    {
      public bool? RelationsBrowsing { get; set; } = false;
      public bool AllowRelationsBrowsing { get; set; }
      public bool? UnreadTicketsCountEnabled { get; set; } = false;
      public int AllowedUnreadTicketsCount { get; set; }
    }

    public class TableDisplayOptions
    {
      public bool? ShowTiles { get; set; } = false;
      public bool TilesOpenDetail { get; set; }
      public bool TilesViews { get; set; }
      public bool CompactTilesViews { get; set; }
      public bool HiddenTileViews { get; set; }
      public bool DetailHorizontal { get; set; }

      public TableDisplayOptions() { }
      /// <summary>
      /// ShowTiles stays nullable and is passed straight through. Every other flag defaults to
      /// false when it is omitted.
      /// </summary>
      public TableDisplayOptions(bool? showTiles, bool tilesOpenDetail = false, bool tilesViews = false, bool detailHorizontal = false, bool compactTileViews = false, bool hideTileViews = false)
      {
        ShowTiles = showTiles;
        TilesOpenDetail = tilesOpenDetail;
        TilesViews = tilesViews;
        DetailHorizontal = detailHorizontal;
        CompactTilesViews = compactTileViews;
        HiddenTileViews = hideTileViews;
      }
    }

    /// <summary>
    /// Set at the end of LoadAvailableSharedViews, so later LoadState calls on the same instance
    /// skip merging the shared views again.
    /// </summary>
    private bool SharedViewsLoaded;
    public CancellationToken currentCancellationToken;
    /// <summary>
    /// Holds the concatenated OuterXml of every Tree element read by LoadState(string...).
    /// CreateStateStringXML writes it back verbatim as GridCtrl's inner XML, so tree state survives
    /// a save without being parsed.
    /// </summary>
    protected string _treeState;
    /// <summary>
    /// True when the current person has no section role of any kind, no section-reader role and no
    /// exceptional-solver role. The constructor computes it once from PersonPrincipal.
    /// </summary>
    protected bool currentPersonOnlyUser;

    #region HTML properties
    public string Name { get; protected set; }

    /// <summary>
    /// Name qualified with a fixed layout-path prefix that ProfileType chooses. The prefix is added
    /// only when Name doesn't already start with it, so an already qualified name comes back
    /// unchanged. This value is the key for ProfileValue.ValueName, PersonGridView.GridName and the
    /// shared-view filter, so changing the prefixes detaches every stored layout.
    /// </summary>
    public string FullName
    {
      get
      {
        var name = Name;
        if (ProfileType == GridProfileType.AM)
        {
          if (!Name.StartsWith(@"Software\RALLAREX\MIMEREX Asset Management\Layout\"))
          {
            name = @"Software\RALLAREX\MIMEREX Asset Management\Layout\" + Name;
          }
        }
        else if (!Name.StartsWith(@"Software\RALLAREX\Service Desk\Layout\"))
        {
          name = @"Software\RALLAREX\Service Desk\Layout\" + Name;
        }
        return name;
      }
    }

    /// <summary>
    /// All views, including unpinned
    /// </summary>
    public List<View> Views { get; set; }

    /// <summary>
    /// Only pinned views
    /// </summary>
    public List<View> PersistentViews { get; set; }

    /// <summary>
    /// The view the grid displays. LoadState picks it, CreateStateStringXML marks it Selected, and
    /// SaveState keeps it in the session state even when it is an unpinned shared view.
    /// </summary>
    public View ActiveView { get; set; }


    public List<ColumnDefinition> Columns { get; set; }

    public ColumnDefinition KeyColumn { get; set; }

    public bool TreeVisible { get; set; }
    public double TreeWidth { get; set; }
    public bool AutoRefresh { get; set; }
    public int AutoRefreshPeriod { get; set; }
    public bool FindFlags { get; set; }


    public bool ShowViews { get; set; }
    /// <summary>
    /// Set by the constructor: 1 for the grid names listed there and -1 for every other grid.
    /// </summary>
    public int useRemoved { get; set; }
    public bool ShowRemoved { get; set; }

    public bool LoadAfterFirstDisplay { get; set; }

    public SelectMode Mode { get; set; }

    public List<string> SelectedKeyValues { get; protected set; }

    public bool AllowHighlight { get; protected set; }

    public bool AllowCompactMode { get; protected set; }

    public TableDisplayOptions DisplayOptions { get; protected set; } = new TableDisplayOptions();

    public TableViewOptions ViewOptions { get; protected set; } = new TableViewOptions();

    public bool AllowClickToUrl { get; protected set; }

    public GridProfileType ProfileType { get; set; }

    public bool UseArchive { get; set; }

    public bool NoNextLoad { get; set; }

    public string StateString { get; set; }

    public bool OptimizeForUnknown { get; set; }
    #endregion


    #region Data
    /// <summary>
    /// Subclasses override this to return true. The base always answers false.
    /// </summary>
    public virtual bool CheckOnlyRequester
    {
      get { return false; }
    }

    /// <summary>
    /// Lookup of views by ViewId across both Views and PersistentViews. LoadState, UpdateOrCreate,
    /// LoadDefaultState and LoadAvailableSharedViews each update it, and GetViewById reads it.
    /// </summary>
    private readonly Dictionary<Guid, View> ViewsById = new Dictionary<Guid, View>();

    /// <summary>
    /// In single-view mode (ShowViews false), LoadDefaultState gives the one view this fixed id, so
    /// that view keeps the same id across loads.
    /// </summary>
    private static readonly Guid SingleViewId = new Guid("1427B763-EE7C-40A0-B2C4-B3C1769CC223");

    public virtual bool RefreshRowSupported => false;

    public virtual bool CountTotalItems => false;
    #endregion

    /// <summary>
    /// Registration with GridFactory happens inside the constructor, before a derived constructor's
    /// body runs, so the factory receives the instance before the subclass has declared its
    /// columns.
    /// </summary>
    public WebGrid(string name)
    {
      this.Name = name;
      this.Columns = new List<ColumnDefinition>();
      this.Views = new List<View>();
      ShowViews = true;
      CustomTables = new List<CustomTableInfo>();

      Mode = SelectMode.Default;
      SelectedKeyValues = new List<string>();

      ProfileType = GridProfileType.SD;

      GridFactory.Register(this);

      currentPersonOnlyUser = !PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole()
        && !PersonPrincipal.CurrentPerson.HaveAnySectionRole(tPerson.TicketRoles.SectionReader)
        && !PersonPrincipal.CurrentPerson.HaveAnySectionRole(tPerson.TicketRoles.SectionExceptionalSolver);

      // UseArchive is switched on only for these exact grid names. Every other grid keeps the
      // default false.
      if (
        name == "Console\\HdTicketListCtrl_AllRequest" ||
        name == @"WebApp\PersonCommunicationGrid" ||
        name == @"WebApp\RequesterTicketsGrid" ||
        name == "Console\\HdTicketListCtrl_Act" ||
        name == "Console\\HdTicketListCtrl_Act_Search"
        )
      {
        UseArchive = true;
      }

      // The comparison is exact and case-sensitive, so a renamed grid silently drops to useRemoved
      // = -1.
      if (
        name == "Console\\HdTicketListCtrl_AllRequest" ||
        name == @"WebApp\PersonCommunicationGrid" ||
        name == @"WebApp\RequesterTicketsGrid" ||
        name == "Console\\HdTicketListCtrl_Act" ||
        name == "Console\\HdTicketListCtrl_Search" ||
        name == "Console\\TicketTemplateListCtrl" ||
        name == "Hd\\PersonListCtrl" ||
        name == "Hd\\HdSectionListCtrl" ||
        name == "Hd\\AccountListCtrl" ||
        name == "Hd\\SlaListCtrl" ||
        name == "Console\\HdTicketListCtrl_TicketsRelatedToNode" ||
        name == "Console\\HdTicketListCtrl_Releated" ||
        name == "Console\\EnumDlg3" ||
        name == "Console\\CDiaryCtrl.State.Diary" ||
        name == "WebApp\\KnowledgeGrid")
      {
        useRemoved = 1;
      }
      else
      {
        useRemoved = -1;
      }

      LoadAfterFirstDisplay = false;
    }

    /// <summary>
    /// Builds the layout from the subclass's built-in profile value rather than the database.
    /// GetStateString decodes the value, and LoadState(string...) parses it with clearViewId set to
    /// true.
    /// </summary>
    public virtual void LoadDefaultState()
    {
      var profileValue = GetInitialProfileValue();
      var state = WebGrid.GetStateString(profileValue);
      LoadState(state, null, true);

      // Single-view mode: the first view is re-keyed to SingleViewId and ViewsById is reduced to
      // that one entry, so lookups by the old id find nothing.
      if (!ShowViews)
      {
        var view = Views.FirstOrDefault();
        if (view != null)
        {
          view.ViewId = SingleViewId;
          ViewsById.Clear();
          ViewsById[view.ViewId] = view;
        }
      }
    }

    /// <summary>
    /// Returns the raw, still encoded profile value for this grid from a person whose
    /// PersonBehaviorId is 3 when the current person has any section role, and 2 otherwise. It
    /// returns null when no non-backup row matches.
    /// </summary>
    public string LoadDefaultStateFromDefaultProfile()
    {
      var isSectionManager = PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole();

      using (var scope = ConnectionScope.Get())
      {
        var cmd = @"select StringValue from ProfileValue LEFT JOIN tPerson ON iPersonId = PersonId where PersonBehaviorId = @id and ValueName=@name and [Backup] = 0";
        // Only the first row is taken when several persons match. The result is not decoded, so
        // callers need GetStateString before LoadState.
        return scope.Connection.Query<string>(cmd, new { name = FullName, id = isSectionManager ? 3 : 2 }, scope.Transaction).FirstOrDefault();
      }
    }

    /// <summary>
    /// The base handles only the "select" callback, building its response with the subclass's
    /// GetSelectCallbackResponse and executing it. Any other callback name, or a null model, yields
    /// null without running anything.
    /// </summary>
    public virtual async Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
    {
      CallbackResponse resp = null;
      if (model == null)
      {
        return null;
      }
      switch (model.callback)
      {
        case "select":
          resp = GetSelectCallbackResponse(model);
          await resp.ExecuteAsync();
          break;
      }

      return resp;
    }

    /// <summary>
    /// Maps a callback name to its response object. "removeColumns" shares the settings response,
    /// "removedColumnschange" shares the columns-change response, and "shareView" and
    /// "sharingSettings" both go to the share-view response. Unknown names return null.
    /// </summary>
    CallbackResponse GetCommonResponse(CallbackModel model)
    {
      switch (model.callback)
      {
        case "updateview":
          return new UpdateViewCallbackResponse(model, this);
        case "settings":
          return new GridSettingsCallbackResponse(model, this);
        case "removeColumns":
          return new GridSettingsCallbackResponse(model, this);
        case "removedColumnschange":
          return new ColumnsChangeCallbackResponse(model, this);
        case "columnschange":
          return new ColumnsChangeCallbackResponse(model, this);
        case "analyzeInExcel":
          return new AnalyzeInExcelCallbackResponse(model, this);
        // The DbProperty switch is read on every call, so toggling it changes which relations
        // response is built from the next callback on.
        case "expandTicketRelations":
          return Mimerex.API.Common.DbProperty.WebApp_TicketsGrid_Optimize
            ? new OptimizedGetTicketRelationsCallbackResponse(model, this)
            : new GetTicketRelationsCallbackResponse(model, this);
        case "expandObjectRelations":
          return new GetObjectRelationsCallbackResponse(model, this);

        case "columnFilterPossibleValues":
          return new GridColumnPossibleValuesCallbackResponse(model, this);

        case "shareView":
        case "sharingSettings":
          return new GridShareViewCallbackResponse(model, this);
        default:
          return null;
      }
    }

    /// <summary>
    /// Executes the response only when GetCommonResponse recognised the callback name. A null
    /// result therefore means either a null model or an unhandled name.
    /// </summary>
    public async Task<CallbackResponse> HandleCommonCallbackAsync(CallbackModel model)
    {
      if (model == null)
      {
        return null;
      }

      var response = GetCommonResponse(model);
      if (response != null)
      {
        await response.ExecuteAsync();
      }

      return response;
    }

    public void LoadState()
    {
      LoadState(PersonPrincipal.CurrentPersonId);
    }

    /// <summary>
    /// Loads the person's non-backup profile row for FullName. currentState is session state that
    /// takes priority over the stored views (see LoadState(string...)).
    /// </summary>
    public void LoadState(int currentLoggedPersonId, string currentState = null)
    {
      var name = FullName;

      using (var scope = ConnectionScope.Get())
      {
        var profile = scope.Connection.Query<ProfileValue>
          (@"
                    select * from ProfileValue where ValueName=@name and PersonId=@person and [Backup] = 0", new { name, person = currentLoggedPersonId }, scope.Transaction).FirstOrDefault();

        // No row, or a row with an empty value: the built-in default is loaded and saved at once,
        // so the next call finds a row.
        if (profile == null || string.IsNullOrEmpty(profile.StringValue))
        {
          LoadDefaultState();
          SaveState(currentLoggedPersonId);
        }
        else
        {
          // GetStateString throws ArgumentException for a value without the "#cpp:" prefix, and
          // LoadState(string...) throws it when GridCtrl is missing or no view parses. Those cases
          // fall back to the default layout without overwriting the stored row. Other exceptions,
          // such as malformed XML, propagate.
          try
          {
            var state = WebGrid.GetStateString(profile.StringValue);
            LoadState(state, currentState);
          }
          catch (ArgumentException ex)
          {
            LoadDefaultState();
          }
        }
      }
    }

    /// <summary>
    /// Copies per-view unread-ticket counts from PersonGridView onto pinned views. It runs only
    /// when AllowedUnreadTicketsCount is positive. Any exception is caught, leaving the views'
    /// cached counts as they were.
    /// </summary>
    public void SetUnreadTicketCountCache(int currentLoggedPersonId)
    {
      try
      {
        if (this.ViewOptions.AllowedUnreadTicketsCount > 0)
        {
          using (var scope = ConnectionScope.Get())
          {
            var counts = GetUnreadTicketCountCache(currentLoggedPersonId, scope.Connection);
            if (counts.Any())
            {
              List<View> views = new List<View>();
              views.AddRange(this.Views);
              foreach (PersonGridView cachedViews in counts)
              {
                // Rows match a view when ViewName equals ViewId.ToString(), which is the lowercase
                // hyphenated Guid form, for example "1427b763-ee7c-40a0-b2c4-b3c1769cc223". A name
                // stored in another format matches nothing.
                var view = views.FirstOrDefault(x => x.ViewId.ToString() == cachedViews.ViewName);
                if (view != null && !view.Unpinned)
                {
                  view.UnreadTicketsCountCached = cachedViews.UnreadTicketsCount;
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
      }
    }

    /// <summary>
    /// Reads every PersonGridView row for this grid's FullName and the given person on the passed
    /// connection. No transaction is given to the query.
    /// </summary>
    public List<PersonGridView> GetUnreadTicketCountCache(int currentPersonId, IDbConnection connection)
    {
      var cachedViews = connection.Query<PersonGridView>
        (@"
                    select * from PersonGridView where GridName=@name and PersonId=@person", new { name = FullName, person = currentPersonId });
      return cachedViews == null ? null : cachedViews.ToList();
    }

    /// <summary>
    /// Merges the shared views visible to the current person into Views and PersistentViews, at
    /// most once per instance. Views are filtered to those whose GridName equals FullName.
    /// </summary>
    private void LoadAvailableSharedViews()
    {
      if (SharedViewsLoaded)
      {
        return;
      }

      var filteredSharedViews = GetAllSharedViews().Where(v => v.GridName == this.FullName);

      foreach (var sharedView in filteredSharedViews)
      {
        // Each shared view is built with the first constructor argument 1 and tagged with its
        // SharedViewId. ParseStateViews passes 0 in the same position for views read from XML.
        View view = new View(1, sharedView, this) { SharedViewId = sharedView.id };
        // A view already present by id, for instance one from session state, is left in Views
        // untouched. The shared copy is then not added.
        if (!ViewsById.ContainsKey(view.ViewId))
        {
          this.Views.Add(view);
          ViewsById[view.ViewId] = view;
        }

        // A shared view already persisted in the profile is replaced by the freshly loaded shared
        // definition. Only the stored Unpinned flag is carried over.
        var index = this.PersistentViews.FindIndex(v => v.ViewId == view.ViewId);
        if (index >= 0)
        {
          var persisted = this.PersistentViews[index];
          this.PersistentViews[index] = view;
          // keep previous modifications, as if created manually from "All views"
          view.Unpinned = persisted.Unpinned;
        }
      }

      SharedViewsLoaded = true;
    }

    public View GetViewById(Guid id)
    {
      View view;
      ViewsById.TryGetValue(id, out view);
      return view;
    }

    /// <summary>
    /// Returns the shared views for the current person. Admins and settings managers get the whole
    /// cached list. Everyone else gets only the ids that the per-person cache lists.
    /// </summary>
    private List<SharedViewExtended> GetAllSharedViews()
    {
      // Don't create the gridService because the classID has to be constant for cache matching.
      var sharedViewsCacheId = View.SharedViewsCacheId;
      // The full list is cached under View.SharedViewsCacheId and shared by all users. The
      // per-person id lists are cached in a dictionary keyed by person id for five minutes.
      var allSharedViews = CacheUtil.GetOrCreateCachedItem(sharedViewsCacheId, LoadAllSharedViews, 5);

      // admins see all shared grids
      if (PersonPrincipal.CurrentPerson.IsAdmin() || PersonPrincipal.CurrentPerson.IsSettingsManager())
        return allSharedViews;

      // user can only see some views
      var sharedViewsForUserCacheId = View.SharedViewsForUserCacheId;
      var viewsForUser = CacheUtil.GetOrCreateCachedDictionaryItem(
        sharedViewsForUserCacheId,
        PersonPrincipal.CurrentPersonId,
        LoadAllSharedViewsForUser,
        TimeSpan.FromMinutes(5));

      // An id missing from the person's list hides that shared view. An id listed without a
      // matching shared view is ignored.
      return allSharedViews.Where(v => viewsForUser.Contains(v.id)).ToList();

      // local functions to load the data with new service to make the cache work properly
      List<SharedViewExtended> LoadAllSharedViews()
      {
        var gridService = new GridService();
        return gridService.GetAllSharedViews();
      }

      List<int> LoadAllSharedViewsForUser(int personId)
      {
        var gridService = new GridService();
        return gridService.GetAllSharedViewsForUser(personId);
      }
    }

    /// <summary>
    /// Parses a decoded state string into tree settings, views and the active view. Column ids are
    /// filled in first by UpdateColumnIds so that views built from the XML can refer to columns by
    /// Id. Throws ArgumentException when GridCtrl is absent or no view results.
    /// </summary>
    public void LoadState(string stateString, string currentStateString = null, bool clearViewId = false)
    {
      this.UpdateColumnIds();
      this.StateString = stateString;

      var stateNode = this.GetStateNode(stateString);
      if (stateNode == null)
        throw new ArgumentException("Grid state node not found in XML.", nameof(stateString));

      this.TreeVisible = GetBoolAttribute(stateNode, "TreeVisible", false);
      this.TreeWidth = GetDoubleAttribute(stateNode, "TreeWidth", 0);
      this.AutoRefresh = GetBoolAttribute(stateNode, "AutoRefresh", false);
      this.AutoRefreshPeriod = GetIntAttribute(stateNode, "AutoRefreshPeriod", 0);
      this.FindFlags = GetBoolAttribute(stateNode, "FindFlags", false);

      // Reset before concatenation, so a second load doesn't append to the previous grid's tree
      // XML.
      this._treeState = "";
      var trees = stateNode.SelectNodes("Tree");
      foreach (XmlNode tree in trees)
      {
        this._treeState += tree.OuterXml;
      }

      View paramView, stateView;
      // Views come from the session state, which is empty when currentStateString is null or
      // empty. PersistentViews come from the stored state and are the only ones that load shared
      // views from the database. clearViewId applies only in multi-view mode.
      this.Views = ParseStateViews(currentStateString, out paramView, loadSharedViewsFromDb: false);
      this.PersistentViews = ParseStateViews(StateString, out stateView, loadSharedViewsFromDb: true, clearViewId: clearViewId && ShowViews);
      // Without session state, Views starts as a copy of the persisted list. It is a separate List
      // holding the same View objects.
      if (Views.Count == 0) Views = PersistentViews.ToList();

      // Persistent views are indexed first, so a session view with the same id overwrites the
      // entry and wins on lookup.
      foreach (var view in PersistentViews) ViewsById[view.ViewId] = view;
      foreach (var view in Views) ViewsById[view.ViewId] = view;

      if (!Views.Any())
        throw new ArgumentException(null, nameof(stateString));

      // Precedence: the view chosen in the session state, then the one chosen in the stored state,
      // then the first pinned view. It can stay null when every view is unpinned.
      ActiveView = paramView ?? stateView ?? Views.FirstOrDefault(v => !v.Unpinned);

      // Shared views are merged last, after ActiveView is set, so a shared view never becomes the
      // active view during this call.
      LoadAvailableSharedViews();
    }

    /// <summary>
    /// Builds one View per View element under GridCtrl. selectedView is the first view whose "View"
    /// attribute equals the URL-decoded "view" request parameter, and otherwise the last view with
    /// Selected="1". An empty state string yields an empty list and a null selectedView.
    /// </summary>
    public List<View> ParseStateViews(string stateString, out View selectedView, bool loadSharedViewsFromDb = true, bool clearViewId = false)
    {
      selectedView = null;
      var viewList = new List<View>();
      if (string.IsNullOrEmpty(stateString))
        return viewList;

      var stateNode = GetStateNode(stateString);
      var viewNodes = stateNode.SelectNodes("View");
      viewList.Clear();

      View paramSelectedView = null, viewByNameSelectedView = null;

      // Reads the current request through a new HttpContextAccessor. Outside a request,
      // HttpContext is null and the desired name becomes an empty string.
      var httpContext = new HttpContextAccessor().HttpContext;
      var desiredViewName = HttpUtility.UrlDecode(httpContext?.GetParam("view") ?? string.Empty);
      foreach (XmlNode viewNode in viewNodes)
      {
        var view = new View(0, viewNode, this, loadSharedViewsFromDb, clearViewId);
        viewList.Add(view);

        if (viewByNameSelectedView == null && GetStringAttribute(viewNode, "View", "") == desiredViewName)
        {
          viewByNameSelectedView = view;
        }

        // Later Selected views overwrite earlier ones, so with two marked views the last one is
        // chosen.
        if (GetBoolAttribute(viewNode, "Selected", false))
        {
          paramSelectedView = view;
        }
      }

      selectedView = viewByNameSelectedView ?? paramSelectedView;
      return viewList;
    }

    /// <summary>
    /// Parses the state XML with DTD processing prohibited and no resolver, so the parse fails on a
    /// DOCTYPE. Returns the /State/GridCtrl element, or null when that path is absent.
    /// </summary>
    public virtual XmlNode GetStateNode(string stateString)
    {
      var doc = new XmlDocument();
      using (var sr = new StringReader(stateString))
      {
        var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        var reader = XmlReader.Create(sr, readerSettings);
        doc.Load(reader);
      }

      var stateNode = doc.SelectSingleNode("/State/GridCtrl");
      return stateNode;
    }

    /// <summary>
    /// Renumbers Index from 0 in SortOrder order. For example, SortOrders 5, 2, 9 give indexes 1,
    /// 0, 2, so the saved indexes are always contiguous.
    /// </summary>
    private static void UpdateViewIndexes(IEnumerable<View> views)
    {
      var i = 0;
      foreach (var view in views.OrderBy(v => v.SortOrder))
      {
        view.Index = i++;
      }
    }

    /// <summary>
    /// Saves two serializations. The session string, built from Views, becomes StateString. The
    /// persistent string, built from PersistentViews, goes to the database. In single-view mode
    /// both are the same string.
    /// </summary>
    public virtual void SaveState(int personId)
    {
      // Only the pinned/main views are saved here, the persistent views
      string persistent;

      // persist pinned and non-shared views, unpinned shared views only when active
      var stateViews = this.Views.FindAll(v => !v.Unpinned || !v.IsShared() || v == ActiveView);
      // stateViews keeps every view that is pinned or not shared, and unpinned shared views only
      // when they are the active one. Those are renumbered and serialized for the session.
      UpdateViewIndexes(stateViews);

      var sessionStateString = this.CreateStateStringXML(personId, stateViews);

      // ShowUnpinned is cleared on every persistent view before serializing it, so the stored
      // profile never carries the transient unpinned flag.
      if (ShowViews)
      {
        // When creating a persisted state from a single view mode, we have to ommit the unpinned views (which are just transient), except for the "shared" ones.
        PersistentViews.Map(v => { v.ShowUnpinned = false; return true; });
        UpdateViewIndexes(PersistentViews);

        persistent = this.CreateStateStringXML(personId, PersistentViews);
      }
      else
      {
        persistent = sessionStateString;
      }

      // StateString always takes the session form, which can hold views that are absent from the
      // database copy.
      this.StateString = sessionStateString;
      this.SaveState(CreateProfileValue(persistent), personId);
    }

    /// <summary>
    /// Writes a State/GridCtrl document with the tree XML, the tree and refresh settings, and one
    /// child element per view from View.SaveState. Booleans are written as "1"/"0", which is the
    /// form GetBoolAttribute reads back.
    /// </summary>
    public string CreateStateStringXML(int personId, List<View> views)
    {
      bool active = false;

      XmlDocument doc = new XmlDocument();
      XmlElement state = doc.CreateElement("State");

      XmlElement gridCtrl = doc.CreateElement("GridCtrl");
      // _treeState is raw XML from a previous load. Assigning it to InnerXml re-parses it, so
      // invalid XML there makes this assignment throw.
      gridCtrl.InnerXml = string.IsNullOrEmpty(_treeState) ? "" : _treeState;
      gridCtrl.Attributes.Append(CreateAttribute(doc, "TreeVisible", TreeVisible ? "1" : "0"));
      // TreeWidth uses the "cs" culture, for example 250.5 becomes "250,5". GetDoubleAttribute
      // reads a value with no '.' in that same culture.
      gridCtrl.Attributes.Append(CreateAttribute(doc, "TreeWidth", TreeWidth.ToString(CultureInfo.GetCultureInfo("cs"))));
      gridCtrl.Attributes.Append(CreateAttribute(doc, "AutoRefresh", AutoRefresh ? "1" : "0"));
      gridCtrl.Attributes.Append(CreateAttribute(doc, "AutoRefreshPeriod", AutoRefreshPeriod.ToString()));
      gridCtrl.Attributes.Append(CreateAttribute(doc, "FindFlags", FindFlags ? "1" : "0"));
      foreach (View view in views)
      {
        XmlElement viewState = view.SaveState(doc);
        // Only the first matching pinned active view is marked Selected, so a reloaded state has
        // at most one Selected view. No view is marked when ActiveView is null.
        if (!active && ActiveView != null && ActiveView.ViewId == view.ViewId && !ActiveView.Unpinned)
        {
          viewState.Attributes.Append(CreateAttribute(doc, "Selected", "1"));
          active = true;
        }
        gridCtrl.AppendChild(viewState);
      }

      state.AppendChild(gridCtrl);
      doc.AppendChild(state);
      return doc.InnerXml;
    }

    /// <summary>
    /// Upserts the non-backup profile row for FullName and the person in one transaction. The row
    /// is inserted through Dapper.Contrib when it is missing and updated by SQL otherwise.
    /// </summary>
    public void SaveState(string profileValue, int personId)
    {
      var name = FullName;

      using (var scope = ConnectionScope.Get())
      {
        scope.BeginTransaction();
        var profile = scope.Connection.Query<ProfileValue>
          ("select * from ProfileValue where ValueName=@pname and PersonId=@person and [Backup] = 0", new { pname = name, person = personId }, scope.Transaction).FirstOrDefault();

        // A new row is filled only with value, person and name. Every other column is left at the
        // model's defaults.
        if (profile == null)
        {
          profile = new ProfileValue();
          profile.StringValue = profileValue;
          profile.PersonId = personId;
          profile.ValueName = name;
          scope.Connection.Insert(profile, scope.Transaction);
        }
        else
        {
          // The object's StringValue is set only for consistency. The SQL update is what changes
          // the stored row.
          profile.StringValue = profileValue;
          scope.Connection.Execute("update ProfileValue set StringValue=@prof where ValueName=@name and PersonId=@person and [Backup] = 0", new { prof = profileValue, name = name, person = personId }, scope.Transaction);
        }
        scope.CommitTransaction();
      }
    }

    /// <summary>
    /// Adds a view, or replaces one with the same ViewId, and indexes it. In single-view mode the
    /// lists are reset to just this view, whatever its id.
    /// </summary>
    public void UpdateOrCreate(View view)
    {
      if (!ShowViews)
      {
        // when using only one view, remove all previous views (only one is really allowed)
        this.Views.Clear();
        this.Views.Add(view);
        this.ViewsById.Clear();
        this.ViewsById[view.ViewId] = view;
        return;
      }

      // find saved state of this view
      var j = this.Views.IndexOf(v => v.ViewId == view.ViewId);
      // IndexOf with a predicate returns -1 when no view has this id. An existing view keeps its
      // position in the list.
      if (j == -1)
      {
        // session = new view, not set in the session
        this.Views.Add(view);
      }
      else
      {
        // session = existing view, set in the session before -> replace it
        this.Views[j] = view;
      }

      this.ViewsById[view.ViewId] = view;
    }

    public static XmlAttribute CreateAttribute(XmlDocument doc, string attributeName, string value)
    {
      XmlAttribute a = doc.CreateAttribute(attributeName);
      a.Value = value;
      return a;
    }

    /// <summary>
    /// Encodes a state string for ProfileValue. GetStateString reverses it. "/" is doubled first,
    /// so every later "/" the encoder writes is unambiguous as an escape.
    /// </summary>
    public string CreateProfileValue(string state)
    {
      var value = state.Replace("/", "//");
      // The ";" that closes each XML entity becomes "/;", for example "&amp;" becomes "&amp/;".
      // This escaped form is skipped by the later ";" pass and restored by GetStateString.
      value = Regex.Replace(value, @"&([^;]*);", @"&$1/;");
      value = value.Replace("\"", "/q");

      // Escapes each ";" not already preceded by "/". A match starts at the character before the
      // ";", so the insert position is m.Index plus one plus the number of slashes inserted so
      // far. For example, "a;b;" gets slashes at 1 and then 4, giving "a/;b/;".
      Regex re = new Regex("[^/](;)");
      var sb = new StringBuilder(value);
      int offset = 1;
      foreach (Match m in re.Matches(value))
      {
        int idx = m.Index + offset++;
        sb.Insert(idx, '/');
      }

      value = sb.ToString();
      // The "#cpp:" prefix and the closing ";" are what GetStateString checks for and strips.
      // Together with the steps above, a state such as x="1;2" is stored as #cpp:x=/q1/;2/q;
      value = "#cpp:" + value + ";";

      return value;
    }

    /// <summary>
    /// Runs the subclass's select response with a null model, letting OnInitialSelect adjust it
    /// first. Returns null without executing when the subclass builds no response.
    /// </summary>
    public async Task<SelectCallbackResponse> InitialSelectAsync()
    {
      var response = GetSelectCallbackResponse(null);
      if (response != null)
      {
        this.OnInitialSelect(response);
        await response.ExecuteAsync();
      }
      return response;
    }

    public abstract string GetInitialProfileValue();

    public abstract void DeclareColumns();

    public abstract string DefaultSortExpression();

    public virtual void OnInitialSelect(SelectCallbackResponse response)
    {
    }

    public abstract SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model);

    public virtual Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
      return null;
    }

    public virtual string TooltipText(string dbColumn, IDictionary<string, object> rowData)
    {
      return null;
    }

    public virtual string RowClass(IDictionary<string, object> rowData)
    {
      return null;
    }

    public virtual bool EmptyInitialSelect()
    {
      return false;
    }

    public virtual bool isSelectEmpty { get; internal set; }

    #region Parameters

    public bool QueryAll { get; set; }

    public bool GetDataOnly { get; set; }

    public IEnumerable<object> Data { get; set; }

    #endregion
    /// <summary>
    /// Fills SelectedKeyValues from the request parameter "&lt;propertyName&gt;_Selected", split on
    /// commas and trimmed. For example, "Tickets" with "12, 15" gives "12" and "15". Without a
    /// request, or with an empty parameter, the list ends up empty.
    /// </summary>
    public void LoadSelected(string propertyName, HttpContext httpContext = null)
    {
      if (Mode == SelectMode.Default)
      {
        return;
      }

      if (httpContext == null)
        httpContext = new HttpContextAccessor().HttpContext;

      if (httpContext == null || httpContext.Request == null)
      {
        SelectedKeyValues = new List<string>();
        return;
      }
      SelectedKeyValues = new List<string>();
      var selected = httpContext.GetParam($"{propertyName}_Selected");
      if (string.IsNullOrEmpty(selected))
      {
        return;
      }

      // Empty entries survive the split, so "1,,2" yields "1", "", "2".
      var vals = selected.Split(',');
      foreach (var val in vals)
      {
        SelectedKeyValues.Add(val.Trim());
      }
    }

    #region Grid custom tables
    public class CustomTableInfo
    {
      public string TableName { get; set; }
      public string Prefix { get; set; }
      // To be used in left join directly on CHDT (inner join already exists) e.g. "LEFT JOIN CHDT2 ON CHDT.iTicketId = CHDT2.iTicketId"
      public string JoinCondition { get; set; }
    }

    public List<CustomTableInfo> CustomTables;

    /// <summary>
    /// Indexes of custom and node-property columns start from this value when the highest existing
    /// index is lower, which keeps them apart from the declared columns.
    /// </summary>
    private const int FirstCustomColumnId = 4096;
    #endregion

    #region Grid semantic properties
    public string WebOptions
    {
      get
      {
        // The client's treeVisible flag carries ShowViews, and searchPanelVisible carries
        // TreeVisible. itemsCountEnabled needs CountTotalItems and the database switch to be off.
        // className carries the assembly-qualified type name.
        return JsonHelper.Encode(new
        {
          treeVisible = ShowViews,
          searchPanelVisible = TreeVisible,
          selectMode = Mode,
          key = KeyColumn,
          showRemoved = ShowRemoved,
          allowHighlight = AllowHighlight,
          showTiles = DisplayOptions.ShowTiles,
          tilesOpenDetail = DisplayOptions.TilesOpenDetail,
          tilesViews = DisplayOptions.TilesViews,
          compactTilesViews = DisplayOptions.CompactTilesViews,
          detailHorizontal = DisplayOptions.DetailHorizontal,
          allowRelationsBrowsing = ViewOptions.AllowRelationsBrowsing,
          allowedUnreadTicketsCount = ViewOptions.AllowedUnreadTicketsCount,
          itemsCountEnabled = CountTotalItems && !DbProperty.WebApp_TableItemsCount_Disable,
          allowClickToUrl = AllowClickToUrl,
          startWithEmptySelection = EmptyInitialSelect(),
          className = ClassName,
          safeNameForId = SafeNameForId,
          noNextLoad = NoNextLoad,
          useAfterFirstDisplay = LoadAfterFirstDisplay,
          usedByOA = ContextParameters.UsedByOA,
          isMobileDevice = ContextParameters.IsMobileDevice,
          supportsRefreshRow = RefreshRowSupported
        });
      }
    }
    #endregion

    #region Static utils for state parsing
    public static string GetStringAttribute(XmlNode node, string attributeName, string defaultValue)
    {
      XmlAttribute attribute = node.Attributes[attributeName];
      return attribute == null ? defaultValue : attribute.Value;
    }

    /// <summary>
    /// Only the exact value "1" is true. "true", "0" or "" read as false, and the default applies
    /// only when the attribute is absent.
    /// </summary>
    public static bool GetBoolAttribute(XmlNode node, string attributeName, bool defaultValue)
    {
      XmlAttribute attribute = node.Attributes[attributeName];
      return attribute == null ? defaultValue : attribute.Value == "1";
    }

    /// <summary>
    /// A value containing '.' after its first character is parsed in the "en" culture, and any
    /// other value in the "cs" culture. For example, "250.5" and "250,5" both give 250.5. An empty
    /// or unparseable value returns the default.
    /// </summary>
    public static double GetDoubleAttribute(XmlNode node, string attributeName, double defaultValue)
    {
      XmlAttribute attribute = node.Attributes[attributeName];
      if (attribute == null)
        return defaultValue;

      if (string.IsNullOrEmpty(attribute.Value))
        return defaultValue;

      double result;
      if (attribute.Value.IndexOf('.') > 0)
      {
        if (!double.TryParse(attribute.Value, NumberStyles.Number, CultureInfo.GetCultureInfo("en"), out result))
          return defaultValue;
      }
      else
      {
        if (!double.TryParse(attribute.Value, NumberStyles.Number, CultureInfo.GetCultureInfo("cs"), out result))
          return defaultValue;
      }
      return result;
    }

    /// <summary>
    /// Parses with the current culture. A missing or unparseable attribute returns the default.
    /// </summary>
    public static int GetIntAttribute(XmlNode node, string attributeName, Int32 defaultValue)
    {
      XmlAttribute attribute = node.Attributes[attributeName];
      if (attribute == null)
        return defaultValue;
      int result;
      if (!Int32.TryParse(attribute.Value, out result))
        return defaultValue;

      return result;
    }

    /// <summary>
    /// Decodes a ProfileValue string written by CreateProfileValue. A null or empty value is
    /// returned as it is, and a value without the "#cpp:" prefix throws ArgumentException, which
    /// LoadState uses to fall back to the default layout.
    /// </summary>
    public static string GetStateString(string profileValue)
    {
      if (string.IsNullOrEmpty(profileValue))
      {
        return profileValue;
      }
      else if (!profileValue.StartsWith("#cpp:"))
        throw new ArgumentException("", nameof(profileValue));

      // Skips the five characters of "#cpp:".
      var stateString = profileValue.Substring(5);
      // Undoes CreateProfileValue's escaping in one pass: "/q" back to a quote and "//" back
      // to "/". A decoded "/b" also becomes a backslash, although CreateProfileValue never writes
      // "/b".
      stateString = Regex.Replace(stateString, "/([qb/])", m => m.Groups[1].Value == "q" ? "\"" : m.Groups[1].Value == "b" ? "\\" : "/");
      // Turns the "&name/;" form of an entity back into "&name;" before the general "/;" pass
      // below.
      stateString = Regex.Replace(stateString, @"&([^/]*)/;", @"&$1;");
      // Drops the single ";" that CreateProfileValue appended. A value that ends in an escaped
      // "/;" loses only the ";".
      if (stateString.EndsWith(";"))
        stateString = stateString.Substring(0, stateString.Length - 1);
      // Last step, so every ";" escaped by the encoder is restored only after the one-pass decode
      // above has left "/;" untouched.
      stateString = stateString.Replace("/;", ";");
      return stateString;
    }

    #endregion

    #region Grid columns methods

    /// <summary>
    /// Gives every indexed column without an Id its Index as the Id, for example Index 3 becomes
    /// "3". Data columns with Index -1 keep no Id.
    /// </summary>
    protected void UpdateColumnIds()
    {
      foreach (var column in Columns)
      {
        if (column.Index >= 0 && string.IsNullOrEmpty(column.Id))
        {
          column.Id = column.Index.ToString();
        }
      }
    }

    /// <summary>
    /// Adds a column indexed by its position in Columns, so the first column gets 0. A permanent
    /// checkbox column is forced visible.
    /// </summary>
    protected ColumnDefinition AddColumn(string caption, string dbColumn, SqlDbType type, string viewName = null,
      ColumnDefinition.EGridListHeaderDataFlag flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft,
      bool slow = false, bool orderNullLast = false, bool modifyColName = false, int? precision = null)
    {
      ColumnDefinition cDef = new ColumnDefinition(-1, caption, dbColumn, type, null, viewName, flags, slow, orderNullLast, modifyColName: modifyColName, precision: precision);
      Columns.Add(cDef);
      if (flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox))
      {
        cDef.Display = true;
      }

      cDef.Index = Columns.Count - 1;
      return cDef;
    }

    /// <summary>
    /// The checkbox column's dbColumn is the current column count, so a checkbox added first gets
    /// index 0 and DB column "0".
    /// </summary>
    protected ColumnDefinition AddCheckboxColumn()
    {
      return this.AddCheckboxColumn<int>(Columns.Count, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
    }

    /// <summary>
    /// The row's selection box: a column of no caption and no database value, rendered by the
    /// checkbox cell.
    /// </summary>
    protected ColumnDefinition AddCheckboxColumn<T>(T dbColumn, ColumnDefinition.EGridListHeaderDataFlag flags = ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox)
        where T : IConvertible
    {
      return AddDbColumn<T>(string.Empty, dbColumn, SqlDbType.Bit, "~/Views/Shared/Grid/Cells/CheckboxCell.cshtml", flags);
    }

    /// <summary>
    /// dbColumn supplies both the index and the column name. For example, an enum member with value
    /// 5 named Subject gives Index 5 and DB column "Subject". A T that can't convert to Int32
    /// throws here.
    /// </summary>
    protected ColumnDefinition AddDbColumn<T>(string caption, T dbColumn, SqlDbType type = SqlDbType.NVarChar, string viewName = null,
      ColumnDefinition.EGridListHeaderDataFlag flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, bool slow = false, bool orderNullLast = false, string customClass = null, int? precision = null, object visualDefaultValue = null,
      bool autoFilter = true, bool visible = true)
        where T : IConvertible
    {
      // A column with its automatic filter off gets no filter, as gccfNoFilter gives.
      if (!autoFilter)
      {
        flags |= ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter;
      }
      // Display follows visible, except that a permanent checkbox is always shown, as the check
      // below enforces.
      ColumnDefinition cDef = new ColumnDefinition(dbColumn.ToInt32(CultureInfo.InvariantCulture), caption, dbColumn.ToString(), type, null, viewName, flags, slow, orderNullLast, customClass, precision: precision) { VisualDefaultValue = visualDefaultValue, Display = visible };
      Columns.Add(cDef);
      if (flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox))
      {
        cDef.Display = true;
      }
      return cDef;
    }

    /// <summary>The same, with the flags required and named as the software-licence grids name them.</summary>
    protected ColumnDefinition AddDbColumn<T>(string caption, T dbColumn, ColumnDefinition.EGridListHeaderDataFlag columnFlags, SqlDbType type = SqlDbType.NVarChar, string template = null)
        where T : IConvertible
    {
      return AddDbColumn(caption, dbColumn, type, template, columnFlags);
    }

    /// <summary>
    /// A required (mandatory) data column is always fetched; isLink marks the column whose value
    /// the row's link reads.
    /// </summary>
    protected ColumnDefinition AddDataColumn(string dbColumn, bool key = false, ColumnDefinition parentColumnDefinition = null, bool alwaysFetchNoClientRender = false,
      bool required = false, bool isMandatory = false, bool isLink = true, bool isVisible = false)
    {
      // Data columns carry no caption or DB type, and Index is set to -1 so UpdateColumnIds gives
      // them no Id. Either required or isMandatory adds the always-fetch flag.
      ColumnDefinition cDef = new ColumnDefinition(-1, dbColumn, null, false, false) { ParentColumnDefinition = parentColumnDefinition, Display = isVisible, IsLink = isLink };
      if (alwaysFetchNoClientRender)
      {
        cDef.Flags |= ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetchNoClientRender;
      }
      if (required || isMandatory)
      {
        cDef.Flags |= ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetch;
      }
      Columns.Add(cDef);
      cDef.Index = -1;
      // The last data column added with key set becomes KeyColumn, and WebOptions sends it to the
      // client as key.
      if (key)
      {
        KeyColumn = cDef;
      }
      return cDef;
    }

    /// <summary>
    /// Backslashes become '-', for example "Console\HdTicketListCtrl_Act" becomes
    /// "Console-HdTicketListCtrl_Act". SafeNameForId takes the part after the last '_', here "Act".
    /// </summary>
    public string SafeName { get { return GetSafeName(Name); } }
    public string SafeNameForId { get { return SafeName.Split('_').Last(); } }

    public string ClassName
    {
      get
      {
        return GetType().AssemblyQualifiedName;
      }
    }

    public static string GetSafeName(string name)
    {
      return name.Replace('\\', '-');
    }

    /// <summary>
    /// Adds one column per custom column of the table and records the table for joins. The index
    /// base is the highest existing column Index, raised to at least 4096. Each column's Index is
    /// the base plus iColumnId, its DB column is "&lt;prefix&gt;_&lt;sColumn&gt;", and its Id is
    /// "c&lt;prefix&gt;&lt;iColumnId&gt;".
    /// </summary>
    protected void AddCustomColumns(string table, string prefix, string owner = "", string suffix = "", string joinCondition = "")
    {
      // Max throws on an empty sequence, so at least one column must be declared before custom
      // columns are added.
      int index = Columns.Select(c => c.Index).Max();
      if (index < FirstCustomColumnId)
        index = FirstCustomColumnId;

      var col = tColumn.CustomColumns(table);
      CustomTables.Add(new CustomTableInfo()
      {
        TableName = table,
        Prefix = prefix,
        JoinCondition = joinCondition
      });

      foreach (var c in col)
      {
        string header = c.LocalizedTitle;
        // owner takes precedence: with both given, the header is "owner (title)" and suffix is
        // ignored.
        if (!string.IsNullOrEmpty(owner))
        {
          header = owner + " (" + header + ")";
        }
        else if (!string.IsNullOrEmpty(suffix))
        {
          header = header + " (" + suffix + ")";
        }

        var dbType = c.DbType;
        // Columns that store their own value, and user-type columns, are shown as text whatever
        // their stored DbType.
        if (c.bUseColumnValue || c.ColumnType == tColumn.ColumnTypeValue.User)
          dbType = SqlDbType.NVarChar;

        ColumnDefinition.EGridListHeaderDataFlag flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable;
        if (dbType == SqlDbType.Float)
        {
          flags |= ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight;
        }
        else
        {
          flags |= ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft;
        }

        var column = AddColumn(header, $"{prefix}_{c.sColumn}", dbType, flags: flags, precision: c.Precision);
        // For example, with a highest index of 12 the base is 4096, so iColumnId 7 gets Index 4103
        // and Id "cCHDT7" for the prefix "CHDT".
        column.Index = index + c.iColumnId;
        column.Id = $"c{prefix}{c.iColumnId}";
      }
    }

    /// <summary>
    /// Adds a column per node property kind, named prefix plus intKindId. The index base is
    /// firstCustomColumnId when given, otherwise the same max-or-4096 rule as AddCustomColumns.
    /// Asset-check tables use their own kind list.
    /// </summary>
    protected void AddNodesProperties(string prefix, bool assetCheckTable = false, int? firstCustomColumnId = null, bool allowFilterVariables = false)
    {
      int index = 0;
      if (firstCustomColumnId != null)
      {
        index = firstCustomColumnId.Value;
      }
      else
      {
        index = Columns.Select(c => c.Index).Max();
        if (index < WebGrid.FirstCustomColumnId)
          index = WebGrid.FirstCustomColumnId;
      }

      var kinds = assetCheckTable ? Kind.GetAllForAssetCheck() : Kind.GetAll();

      foreach (var p in kinds)
      {
        string caption = p.LocalizedName;

        ColumnDefinition column;
        // Kind type 2 gets the date-time cell, centred. Type 4, when filter variables are allowed,
        // gets only gccfNoFilter and so isn't sortable. All other kinds are sortable and
        // left-aligned with their precision.
        if (p.KindDataTypeId == 2)
          column = AddColumn(caption, prefix + p.intKindId, p.DbType, "Grid/Cells/DateTimeCell", flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter);
        else if (p.KindDataTypeId == 4 && allowFilterVariables)
          column = AddColumn(caption, prefix + p.intKindId, p.DbType, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter);
        else
          column = AddColumn(caption, prefix + p.intKindId, p.DbType, flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, precision: p.Precision);

        column.Index = index + p.intKindId;
        // A kind with a code gets Id "pc<code>", so the id stays stable whatever its intKindId,
        // and one without gets "pi<intKindId>".
        if (p.intKindCode != null)
        {
          column.Id = $"pc{p.intKindCode}";
        }
        else
        {
          column.Id = $"pi{p.intKindId}";
        }
      }
    }
    #endregion


    #region State management

    /// <summary>
    /// Writes Data as an xlsx sheet. The header row holds the captions of the active view's visible
    /// columns that have one, and each data row is written cell by cell according to the column's
    /// DbType. When rows exist, they become a styled Excel table with autofilter.
    /// </summary>
    public MemoryStream AnalyzeInExcel(CallbackModel model)
    {
      var workbook = new XSSFWorkbook();
      var name = model.viewName.ReplaceInvalidFileNameChars('_') ?? string.Empty;

      XSSFSheet sheet;
      // A name the workbook rejects for a sheet, for example an invalid sheet name, falls back to
      // the default sheet name.
      try
      {
        sheet = string.IsNullOrEmpty(name) ? (XSSFSheet)workbook.CreateSheet() : (XSSFSheet)workbook.CreateSheet(name);
      }
      catch (Exception)
      {
        sheet = (XSSFSheet)workbook.CreateSheet();
      }


      var dataAsList = Data.ToList();
      var columnNumber = 0;
      var allVisibleColumns = this.ActiveView.VisibleColumns;
      // Columns without a caption are left out of both the header and the rows, so every written
      // cell lines up under a header.
      var visibleColumns = allVisibleColumns.Where(x => !string.IsNullOrEmpty(x.Definition.Caption)).ToList();
      var visibleColumnNumber = visibleColumns.Count;

      var header = sheet.CreateRow(0);

      var createHelper = workbook.GetCreationHelper();
      var dateCellStyle = workbook.CreateCellStyle();
      // The date format follows the UI culture: LCID 1033 gets a month-first format with AM/PM,
      // and every other culture a day-first 24-hour one.
      var format = Thread.CurrentThread.CurrentUICulture.LCID == 1033 ? createHelper.CreateDataFormat().GetFormat("M/D/YYYY HH:MM AM/PM") : createHelper.CreateDataFormat().GetFormat("D.M.YYYY HH:MM");
      dateCellStyle.DataFormat = format;

      ICellStyle textStyle = workbook.CreateCellStyle();
      textStyle.DataFormat = workbook.CreateDataFormat().GetFormat("text");

      foreach (var column in visibleColumns)
      {
        var cell = header.CreateCell(columnNumber, CellType.String);
        cell.SetCellValue(column.Definition.Caption);
        cell.CellStyle = textStyle;
        columnNumber++;
      }

      // Without rows, the workbook keeps only the header row, with no sizing and no table.
      if (Data != null && Data.Count() > 0)
      {
        var rowNumber = 1;

        foreach (dynamic row in Data)
        {
          IDictionary<string, object> cells = (IDictionary<string, object>)row;
          var currentRow = sheet.CreateRow(rowNumber);
          columnNumber = 0;

          // Cells are written in the order of the captioned visible columns, so they line up with
          // the header row.
          var currentRowCells = visibleColumns.Select(y => new KeyValuePair<string, object>(y.Definition.DisplayDbColumn, cells.TryGetValue(y.Definition.DisplayDbColumn, out var v) ? v : null)).ToList();

          foreach (var col in currentRowCells)
          {
            ICell cell = null;
            var cellValue = col.Value;

            // The type is looked up by DisplayDbColumn, so when two visible columns share it, the
            // first one's type applies to both.
            var valueType = allVisibleColumns.Where(x => x.Definition.DisplayDbColumn == col.Key).First().Definition.DbType;
            switch (valueType)
            {
              // These types, and any type without a case below, produce no cell, so that position
              // stays blank.
              case DbType.Currency:
              case DbType.Decimal:
              case DbType.Guid:
              case DbType.Int16:
                break;
              // A null or empty value leaves the cell blank. Otherwise a TRUE()/FALSE() formula
              // makes Excel treat the cell as a real boolean.
              case DbType.Boolean:
                if (cellValue == null)
                  break;
                if (string.IsNullOrEmpty(cellValue?.ToString()))
                  break;
                cell = currentRow.CreateCell(columnNumber, CellType.Formula);
                if (Convert.ToBoolean(cellValue))
                  cell.SetCellFormula("TRUE()");
                else
                  cell.SetCellFormula("FALSE()");
                break;
              case DbType.String:
                if (cellValue == null)
                  break;
                cell = currentRow.CreateCell(columnNumber, CellType.String);
                // Text is cut to 32767 characters, the limit of one Excel cell.
                cell.SetCellValue(Convert.ToString(cellValue)?.Length > 32767 ? Convert.ToString(cellValue).Substring(0, 32767) : Convert.ToString(cellValue));
                cell.CellStyle = textStyle;
                break;
              case DbType.Int32:
                if (cellValue == null)
                  break;
                try
                {
                  // Int32 columns are widened to Int64. A value that doesn't convert, such as
                  // non-numeric text, is written as text instead of failing the export.
                  var convertedValue = Convert.ToInt64(cellValue);
                  cell = currentRow.CreateCell(columnNumber, CellType.Numeric);
                  cell.SetCellValue(convertedValue);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                  cell = currentRow.CreateCell(columnNumber, CellType.String);
                  cell.SetCellValue(Convert.ToString(cellValue)?.Length > 32767 ? Convert.ToString(cellValue).Substring(0, 32767) : Convert.ToString(cellValue));
                  cell.CellStyle = textStyle;
                }
                break;
              case DbType.Double:
                if (cellValue == null)
                  break;
                cell = currentRow.CreateCell(columnNumber, CellType.Numeric);
                cell.SetCellValue(Convert.ToDouble(cellValue));
                break;
              case DbType.Date:
              case DbType.DateTime:
                if (cellValue != null)
                {
                  cell = currentRow.CreateCell(columnNumber);
                  var date = Convert.ToDateTime(cellValue);
                  // DateTime values pass through ToUserLocal and stay numeric dates. Date values
                  // are written as text in the current culture's short format, so the date style
                  // doesn't reformat them.
                  if (valueType == DbType.DateTime)
                  {
                    date = date.ToUserLocal();
                    cell.SetCellValue(date);
                  }
                  else
                  {
                    cell.SetCellValue(date.ToString("d"));
                  }
                  cell.CellStyle = dateCellStyle;
                }
                break;
            }
            columnNumber++;
          }
          rowNumber++;
        }

        columnNumber = 0;
        foreach (var column in visibleColumns)
        {
          var columnValueType = column.Definition.DbType;
          // Boolean columns get a fixed width of 5000 and every other column is auto-sized to its
          // content.
          if (columnValueType == DbType.Boolean)
          {
            sheet.SetColumnWidth(columnNumber, 5000);
          }
          else
          {
            sheet.AutoSizeColumn(columnNumber);
          }

          columnNumber++;
        }

        var table = sheet.CreateTable();
        table.DisplayName = "table";
        var ctTable = table.GetCTTable();
        var ctTableStyle = new CT_TableStyleInfo();
        ctTableStyle.name = "TableStyleMedium9";
        ctTableStyle.showColumnStripes = false;
        ctTableStyle.showRowStripes = true;
        ctTable.tableStyleInfo = ctTableStyle;

        var dataCount = dataAsList.Count();
        // The table covers the header plus every data row. For example, 10 rows and 4 columns give
        // A1:D11.
        var reference = new AreaReference(new CellReference(0, 0), new CellReference(dataCount, visibleColumnNumber - 1));

        ctTable.@ref = reference.FormatAsString();
        ctTable.displayName = "table";
        ctTable.name = "table";
        ctTable.id = 1;
        ctTable.tableColumns = new CT_TableColumns();
        ctTable.tableColumns.tableColumn = new List<CT_TableColumn>();

        columnNumber = 0;
        foreach (var column in visibleColumns)
        {
          var tableColumnHeader = new CT_TableColumn();
          tableColumnHeader.name = column.Definition.Caption;
          // Table column ids are 1-based and follow the header order. Names equal the captions,
          // which must match the header cells.
          tableColumnHeader.id = (uint)(columnNumber + 1);
          ctTable.tableColumns.tableColumn.Add(tableColumnHeader);
          columnNumber++;
        }

        // An empty autofilter element adds the filter buttons to the table's header row.
        ctTable.autoFilter = new CT_AutoFilter();
      }

      using var outputStream = new MemoryStream();
      workbook.Write(outputStream, false);
      outputStream.Close();
      return outputStream;
    }

    #endregion
  }
}
