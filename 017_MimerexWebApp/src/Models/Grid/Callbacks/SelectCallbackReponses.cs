/*
 * Turns a grid callback from the client into a response. A CallbackResponse subclass is built from
 * the request model and the grid, ExecuteAsync does the work, and GetJson serializes what goes
 * back to the client. The shared base reads named values from AdditionalParameters and removes
 * each one it reads, so whatever is left is echoed back. It applies view commands to the grid's
 * working Views list and its PersistentViews list, then saves grid state. The two column responses
 * only select or adjust a view, while the two relations responses run the view commands, build a
 * parameterised SQL query through FormatQuery overrides and load rows with Dapper under the grid's
 * cancellation token.
 */
using Mimerex.API.Common;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Grid.Callbacks;

/// <summary>
/// Holds the per-callback state shared by all responses; subclasses implement ExecuteAsync and most
/// override GetJson to choose which of these values reach the client.
/// </summary>
public abstract class CallbackResponse
{
    /// <summary>
    /// Built once in the constructor from the current request; RenderViewAsync returns null when it
    /// is null.
    /// </summary>
    protected ControllerContext _ctx;
    [NonSerialized] public CallbackModel _model;
    [NonSerialized] public View RequestedView;
    [NonSerialized] public WebGrid _grid;
    /// <summary>
    /// Copied from the model in the constructor and left null when there is no model; the relations
    /// responses echo it as archive.
    /// </summary>
    [NonSerialized] public bool? Archive = null;
    /// <summary>
    /// Starts as the grid's StateString and is refreshed after SaveState, so the JSON carries the
    /// state that was just saved.
    /// </summary>
    [NonSerialized] public string StateString;
    [NonSerialized] public string SessionId;
    /// <summary>
    /// Set to true only by Restore, and only when a restore actually takes place.
    /// </summary>
    [NonSerialized] public bool ViewRestored;
    /// <summary>
    /// Computed at the end of UpdateRequestedView.
    /// </summary>
    [NonSerialized] public bool ViewNewNotSaved;
    [NonSerialized] public bool Unpinned;
    /// <summary>
    /// Extra request values keyed by name. TryGetParameter removes each key it reads, so the
    /// additional field in the JSON holds only unread keys plus any added here, such as
    /// __newViewId.
    /// </summary>
    public Dictionary<string, string> AdditionalParameters { get; set; }
    /// <summary>
    /// Callback name echoed back to the client; it is "select" when the response is built without a
    /// model.
    /// </summary>
    public string Callback { get; private set; }

    /// <summary>
    /// The model may be null, in which case parameters start empty and Callback is "select". The
    /// grid must not be null because its StateString is read here.
    /// </summary>
    public CallbackResponse(CallbackModel model, WebGrid grid)
    {
        _ctx = this.GetContext();
        _model = model;
        _grid = grid;
        this.AdditionalParameters = model?.additionalData ?? new Dictionary<string, string>();
        this.Callback = _model == null ? "select" : _model.callback;
        this.Archive = _model?.archive;
        this.StateString = grid.StateString;
        this.ViewRestored = false;
        this.ViewNewNotSaved = false;
        this.Unpinned = false;
    }

    public abstract Task ExecuteAsync();

    /// <summary>
    /// Builds a minimal controller context for rendering partial views outside an action. Route
    /// values name a RenderPartialView action, and the HttpContext comes from the current request
    /// through HttpContextAccessor.
    /// </summary>
    protected ControllerContext GetContext()
    {
        RouteData rd = new();
        rd.Values.Add("action", "RenderPartialView");
        rd.Values.Add("controller", "Controller");

        ActionContext actionContext = new(new HttpContextAccessor().HttpContext, rd, new ControllerActionDescriptor());
        return new ControllerContext(actionContext);
    }

    /// <summary>
    /// Reads a raw value and removes it, so a second call with the same name returns false. Every
    /// typed overload goes through this one, so it consumes the key even when parsing then fails.
    /// </summary>
    public bool TryGetParameter(string name, out string value)
    {
        if (this.AdditionalParameters.TryGetValue(name, out value))
        {
            this.AdditionalParameters.Remove(name);
            return true;
        }

        return false;
    }

    public bool TryGetParameter(string name, out Guid value)
    {
        // Guid.Empty when the key is missing or is not a valid Guid.
        value = default;

        return this.TryGetParameter(name, out string valString) && Guid.TryParse(valString, out value);
    }

    public bool TryGetParameter(string name, out int value)
    {
        value = 0;

        return this.TryGetParameter(name, out string valString) && int.TryParse(valString, out value);
    }

    /// <summary>
    /// Expects a JSON array such as "[3,7]", which gives a list holding 3 and 7. A missing key
    /// leaves an empty list rather than null.
    /// </summary>
    public bool TryGetParameter(string name, out List<int> value)
    {
        value = new List<int>();

        return this.TryGetParameter(name, out string valString) && TryDeserializer(valString, out value);

        // Malformed JSON is caught and turned into an empty list and false, so callers never see a
        // parse exception.
        static bool TryDeserializer(string valString, out List<int> value)
        {
            try
            {
                value = JsonConvert.DeserializeObject<List<int>>(valString);
                return true;
            }
            catch { value = new List<int>(); return false; }
        }
    }

    public bool TryGetParameter(string name, out bool value)
    {
        value = false;

        // bool.TryParse accepts only "true" or "false" in any casing; any other text yields false.
        return this.TryGetParameter(name, out string valString) && bool.TryParse(valString, out value);
    }

    /// <summary>
    /// Blocks on RenderViewAsync and returns its string result.
    /// </summary>
    internal virtual string RenderView(string viewName, View forView)
    {
        return RenderViewAsync(viewName, forView).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Renders the named partial view into a string, with forView as its model. With no controller
    /// context it returns null. Any exception is caught, and its message text is returned in place
    /// of the HTML.
    /// </summary>
    internal virtual async Task<string> RenderViewAsync(string viewName, View forView, CancellationToken cancellationToken = default)
    {
        if (_ctx == null)
        {
            return null;
        }

        try
        {
            using (StringWriter sw = new())
            {
                IView partialView = SelectCallbackResponse.GetPartialView(viewName, _ctx);

                var metadata = new EmptyModelMetadataProvider();
                // The empty dictionary exists only so the next constructor can take its metadata
                // and model state while setting forView as the model.
                var vdd = new ViewDataDictionary<View>(metadata, new ModelStateDictionary());
                var viewData = new ViewDataDictionary<View>(vdd, forView);

                var tempData = new TempDataDictionary(_ctx.HttpContext, new SessionStateTempDataProvider(null));

                ViewContext viewContext = new(_ctx, partialView, viewData, tempData, sw, new HtmlHelperOptions());
                await partialView.RenderAsync(viewContext);

                return sw.GetStringBuilder().ToString();
            }
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    /// <summary>
    /// Applies the model's command in three stages. Show, delete, pin, unpin, restore and
    /// updateShare may pick an existing view. If no view was picked, a View is built from the
    /// model, registered and made active. Move, save and share then act on the view named in the
    /// parameters. Grid state is saved last, so it includes the changes from every stage. Unknown
    /// commands skip both switches and reach only the fallback. With no model nothing happens and
    /// RequestedView stays null.
    /// </summary>
    internal virtual void UpdateRequestedView()
    {
        if (_model == null)
        {
            return;
        }

        switch (_model.command)
        {
            case "show":
                Show();
                break;
            case "delete":
                Delete();
                break;
            case "pin":
                Pin();
                break;
            case "unpin":
                Unpin();
                break;
            case "restore":
                Restore();
                break;
            case "updateShare":
                UpdateSharedViewSettings();
                break;
        }

        // Reached when no command set a view, including when a lookup gave null; updateShare never
        // sets one, so it always comes here.
        if (RequestedView == null)
        {
            View view = new View(_model, _grid);

            // The request carried no view id, so the new view's ViewId is sent back to the client
            // under __newViewId.
            if (_model.viewId == Guid.Empty)
            {
                AdditionalParameters["__newViewId"] = view.ViewId.ToString();
            }

            _grid.UpdateOrCreate(view);
            SetRequestedView(view);

            // Both toggles run only on this fallback path, and only when their parameter is
            // present.
            ToggleRelationsBrowsing();
            ToggleUnreadTicketsCount();
        }

        switch (_model.command)
        {
            case "move":
                Move();
                break;
            case "save":
                Save();
                break;
            case "share":
                Share();
                break;
        }

        _grid.SaveState(PersonPrincipal.CurrentPersonId);

        this.StateString = _grid.StateString;
        // True when the model is not unpinned and no persistent view has the model's viewId. A
        // pinned model whose id is absent from PersistentViews gives true; an unpinned model
        // always gives false.
        this.ViewNewNotSaved = !_model.unpinned && !_grid.PersistentViews.Any(v => v.ViewId == _model.viewId);
    }

    protected View GetView(Guid id)
    {
        return _grid.GetViewById(id);
    }

    private View GetPersistentView(Guid viewId)
    {
        return _grid.PersistentViews.FirstOrDefault(v => v.ViewId == viewId);
    }

    /// <summary>
    /// Ignores null, so a failed lookup leaves both ActiveView and RequestedView unchanged.
    /// </summary>
    protected void SetRequestedView(View view)
    {
        if (view != null)
        {
            _grid.ActiveView = view;
            this.RequestedView = view;
        }
    }

    /// <summary>
    /// Activates the view named by __setViewId; if the lookup gives null, RequestedView stays null
    /// and UpdateRequestedView builds a view from the model.
    /// </summary>
    private void Show()
    {
        this.TryGetParameter("__setViewId", out Guid viewId);
        View view = GetView(viewId);

        SetRequestedView(view);
    }

    /// <summary>
    /// Brings a view back to its saved form. A shared view restores itself in place, while a
    /// private view is swapped for its persistent copy at the same position in Views.
    /// </summary>
    private void Restore()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        View view = GetView(viewId);

        if (view == null)
        {
            return;
        }

        if (view.IsShared())
        {
            view.RestoreSharedView();
            SetRequestedView(view);
            this.ViewRestored = true;
            return;
        }

        View _persistentView = GetPersistentView(viewId);

        if (_persistentView != null && view != null)
        {
            // The position is taken before removal, and the copy is appended if that position is
            // past the shortened list. Example: with Views A, B, C, restoring C at index 2 leaves
            // two items; 2 is not below 2, so the copy is added and ends up at index 2 again.
            int index = _grid.Views.FindIndex(v => v == view);

            _grid.Views.Remove(view);

            if (index < 0 || index >= _grid.Views.Count) _grid.Views.Add(_persistentView);
            else _grid.Views.Insert(index, _persistentView);

            SetRequestedView(_persistentView);

            this.ViewRestored = true;
        }
    }

    /// <summary>
    /// Removes the view from both Views and PersistentViews, first deleting its shared record if it
    /// is shared, then activates the view named by __setViewId.
    /// </summary>
    private void Delete()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        View viewToDelete = GetView(viewId);

        if (viewToDelete == null)
        {
            return;
        }

        if (viewToDelete.IsShared())
        {
            viewToDelete.DeleteSharedView();
        }

        _grid.Views.Remove(viewToDelete);

        View _persistentView = GetPersistentView(viewId);

        if (_persistentView != null)
        {
            _grid.PersistentViews.Remove(_persistentView);
        }

        this.TryGetParameter("__setViewId", out Guid setViewId);
        View view = GetView(setViewId);

        SetRequestedView(view);
    }

    /// <summary>
    /// Applies __unreadTicketsCountEnabled to the requested view and copies it onto the view's
    /// persistent copy, so the saved view keeps the flag.
    /// </summary>
    private void ToggleUnreadTicketsCount()
    {
        if (RequestedView == null)
        {
            return;
        }

        if (this.TryGetParameter("__unreadTicketsCountEnabled", out bool enabled))
        {
            RequestedView.UnreadTicketsCountEnabled = enabled;

            View _persistentView = GetPersistentView(RequestedView.ViewId);

            if (_persistentView != null)
            {
                _persistentView.UnreadTicketsCountEnabled = enabled;
            }
        }
    }

    /// <summary>
    /// Works the same way as ToggleUnreadTicketsCount, but for the __relationsBrowsing flag.
    /// </summary>
    private void ToggleRelationsBrowsing()
    {
        if (RequestedView == null)
        {
            return;
        }

        if (this.TryGetParameter("__relationsBrowsing", out bool enabled))
        {
            RequestedView.RelationsBrowsing = enabled;

            View _persistentView = GetPersistentView(RequestedView.ViewId);

            if (_persistentView != null)
            {
                _persistentView.RelationsBrowsing = enabled;
            }
        }
    }

    /// <summary>
    /// Saves the view named by __viewId and makes it active.
    /// </summary>
    private void Save()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        View view = GetView(viewId);

        Save(view);
        SetRequestedView(view);
    }

    /// <summary>
    /// Writes the view into PersistentViews. A shared view first pushes its value to its shared
    /// record, and if it is also unpinned its persistent copy is dropped instead. Any other view
    /// replaces the entry with the same ViewId in place, keeping its position, or is appended at
    /// the end.
    /// </summary>
    private void Save(View view)
    {
        if (view == null)
        {
            return;
        }

        bool isShared = view.IsShared();

        if (isShared)
        {
            view.UpdateSharedViewValue();
        }

        if (isShared && view.Unpinned)
        {
            View _persistentView = GetPersistentView(view.ViewId);

            if (_persistentView != null)
            {
                _grid.PersistentViews.Remove(_persistentView);
            }
            return;
        }

        int index = _grid.PersistentViews.FindIndex(v => v.ViewId == view.ViewId);

        if (index == -1)
        {
            _grid.PersistentViews.Add(view);
        }
        else
        {
            _grid.PersistentViews[index] = view;
        }
    }

    /// <summary>
    /// Moves a view in front of the view named by __nextViewId in both lists, or to the end when
    /// that id is not found. Moving a view also pins it.
    /// </summary>
    private void Move()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        this.TryGetParameter("__nextViewId", out Guid nextViewId);

        View view = GetView(viewId);

        if (view == null)
        {
            return;
        }

        view.Unpinned = false;

        _grid.Views.Remove(view);

        // The search runs after removal, so the index refers to the shortened list. Example: with
        // Views A, B, C, moving C before A removes C, finds A at 0 and inserts there, giving C, A,
        // B.
        int index = _grid.Views.FindIndex(v => v.ViewId == nextViewId);

        if (index != -1)
        {
            _grid.Views.Insert(index, view);
        }
        else
        {
            _grid.Views.Add(view);
        }

        View _persistentView = GetPersistentView(viewId);

        if (_persistentView != null)
        {
            _grid.PersistentViews.Remove(_persistentView);
        }

        index = _grid.PersistentViews.FindIndex(v => v.ViewId == nextViewId);

        if (index != -1)
        {
            // The live view object is inserted rather than the old persistent copy, so both lists
            // now hold the same instance.
            _grid.PersistentViews.Insert(index, view);
        }
        else
        {
            _grid.PersistentViews.Add(view);
        }

        SetRequestedView(view);
    }

    /// <summary>
    /// Clears both unpinned flags and puts the view last in PersistentViews, replacing any earlier
    /// copy, so pinning again also moves it to the end.
    /// </summary>
    private void Pin()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        View view = GetView(viewId);

        if (view == null)
        {
            return;
        }

        view.Unpinned = false;
        view.ShowUnpinned = false;

        SetRequestedView(view);

        View _persistentView = GetPersistentView(view.ViewId);

        if (_persistentView != null)
        {
            _grid.PersistentViews.Remove(_persistentView);
        }

        _grid.PersistentViews.Add(view);
    }

    /// <summary>
    /// Marks the view unpinned, updates PersistentViews and chooses the view to show next.
    /// </summary>
    private void Unpin()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        View view = GetView(viewId);

        if (view == null)
        {
            return;
        }

        view.Unpinned = true;

        int index = view.Index;

        View _persistentView = GetPersistentView(view.ViewId);

        if (_persistentView != null)
        {
            _grid.PersistentViews.Remove(_persistentView);
        }

        // A private unpinned view stays persisted, at the end of the list with its Unpinned flag;
        // a shared one is left out of PersistentViews.
        if (!view.IsShared())
        {
            _grid.PersistentViews.Add(view);
        }

        this.TryGetParameter("__nextViewId", out Guid nextViewId);
        View nextView = GetView(nextViewId);

        // Without a usable __nextViewId, the view whose Index is one lower becomes active, or
        // Index 0 when the unpinned view was first: Index 3 looks for 2, and Index 0 looks for 0.
        // If no view matches, RequestedView stays null and UpdateRequestedView falls back to a
        // view built from the model.
        if (nextView == null)
        {
            int newActiveIndex = index > 0 ? index - 1 : 0;

            nextView = _grid.Views.FirstOrDefault(v => v.Index == newActiveIndex);
        }

        SetRequestedView(nextView);
    }

    /// <summary>
    /// Turns the view into one shared with __groupIds and __userIds, records the current person as
    /// owner and brings PersistentViews into line.
    /// </summary>
    private void Share()
    {
        this.TryGetParameter("__viewId", out Guid viewId);
        this.TryGetParameter("__groupIds", out List<int> groupIds);
        this.TryGetParameter("__userIds", out List<int> userIds);

        View view = GetView(viewId);

        if (view == null)
        {
            return;
        }

        int sharedViewId = view.ChangeToSharedView(groupIds, userIds);
        view.SharedViewId = sharedViewId;
        view.OwnerPersonId = PersonPrincipal.CurrentPersonId;
        view.OwnerPersonName = PersonPrincipal.CurrentPerson.sPerson;

        // A pinned view keeps or gains a persistent entry carrying the new shared id and owner; an
        // unpinned view loses its persistent entry.
        View _persistentView = GetPersistentView(viewId);

        if (_persistentView != null)
        {
            if (view.Unpinned)
            {
                _grid.PersistentViews.Remove(_persistentView);
            }
            else
            {
                _persistentView.SharedViewId = sharedViewId;
                _persistentView.OwnerPersonId = PersonPrincipal.CurrentPersonId;
                _persistentView.OwnerPersonName = PersonPrincipal.CurrentPerson.sPerson;
            }
        }
        else if (!view.Unpinned)
        {
            _grid.PersistentViews.Add(view);
        }

        SetRequestedView(view);
    }

    /// <summary>
    /// Updates the group, user and owner settings of the view found by SharedViewId. A positive
    /// __unshareViewId takes precedence over __sharedViewId and also marks the call as an unshare.
    /// </summary>
    private void UpdateSharedViewSettings()
    {
        this.TryGetParameter("__sharedViewId", out int sharedViewId);

        bool unshare = false;

        if (this.TryGetParameter("__unshareViewId", out int unshareViewId) && unshareViewId > 0)
        {
            sharedViewId = unshareViewId;
            unshare = true;
        }

        this.TryGetParameter("__groupIds", out List<int> groupIds);
        this.TryGetParameter("__userIds", out List<int> userIds);
        this.TryGetParameter("__viewOwner", out int ownerPersonId);

        View view = _grid.Views.FirstOrDefault(v => v.SharedViewId == sharedViewId);

        if (view == null)
        {
            return;
        }

        view.UpdateSharedViewSettings(groupIds, userIds, ownerPersonId);

        View _persistentView = _grid.PersistentViews.FirstOrDefault(v => v.SharedViewId == sharedViewId);

        // With no persistent copy, an unshare clears the shared id, marks the view unpinned and
        // passes it through Save.
        if (_persistentView == null)
        {
            if (unshare)
            {
                view.SharedViewId = 0;
                view.Unpinned = true;
                Save(view);
            }
            return;
        }

        // The owner fields are copied from the live view after its UpdateSharedViewSettings call
        // has run.
        _persistentView.OwnerPersonId = view.OwnerPersonId;
        _persistentView.OwnerPersonName = view.OwnerPersonName;
        if (unshare)
        {
            _persistentView.SharedViewId = 0;
        }
    }

    /// <summary>
    /// Serializes the whole response object; the subclasses here replace this with anonymous
    /// objects that list their fields explicitly.
    /// </summary>
    public virtual string GetJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// This and GetAppOperationData return null unless a subclass overrides them.
    /// </summary>
    public virtual AppOperation GetAppOperation()
    {
        return null;
    }

    public virtual List<AppOperationData> GetAppOperationData()
    {
        return null;
    }
}

/// <summary>
/// Runs the view commands, then applies the __columns list to the requested view.
/// </summary>
public class ColumnsChangeCallbackResponse : CallbackResponse
{
    public ColumnsChangeCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override Task ExecuteAsync()
    {
        UpdateRequestedView();

        if (TryGetParameter("__columns", out string columns))
        {
            // The list is split on commas with no trimming: "Name,Date" gives Name and Date, while
            // "Name, Date" keeps a leading space on the second item.
            string[] a_s_Columns = columns.Split(',');
            RequestedView.UpdateVisibleColumns(a_s_Columns);
            _grid.UpdateOrCreate(RequestedView);
            // State is saved a second time because UpdateRequestedView saved it before the columns
            // changed.
            _grid.SaveState(PersonPrincipal.CurrentPersonId);
        }

        this.StateString = _grid.StateString;

        return Task.CompletedTask;
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            view = RequestedView,
            stateString = StateString,
            viewNewNotSaved = ViewNewNotSaved,
            additional = AdditionalParameters,
            callback = Callback
        });
    }
}

/// <summary>
/// Returns a view's column setup without running view commands. It uses the view named by
/// __setViewId, or builds one from the model when that id is missing or not found, then registers
/// the view, makes it active and saves state.
/// </summary>
public class GetColumnsCallbackResponse : CallbackResponse
{
    public GetColumnsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override Task ExecuteAsync()
    {
        View view = null;

        if (TryGetParameter("__setViewId", out Guid viewId))
        {
            view = GetView(viewId);
        }

        if (view == null)
        {
            view = new View(_model, _grid);
        }

        SetRequestedView(view);

        _grid.UpdateOrCreate(RequestedView);
        _grid.SaveState(PersonPrincipal.CurrentPersonId);

        this.StateString = _grid.StateString;

        return Task.CompletedTask;
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            view = RequestedView,
            stateString = StateString
        });
    }
}

/// <summary>
/// Loads one level of object relations. UpdateRequestedView must run before BuildQuery, because
/// BuildQuery writes onto RequestedView.
/// </summary>
public class GetObjectRelationsCallbackResponse : SelectCallbackResponse
{
    public GetObjectRelationsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override async Task ExecuteAsync()
    {
        this.UpdateRequestedView();
        BuildQuery();

        await ExecuteQueryAsync();
    }

    /// <summary>
    /// Rows are buffered and passed to FillRecords. A TaskCanceledException ends the call with no
    /// rows. A SqlException is swallowed only when the grid's token has been cancelled; otherwise
    /// it propagates.
    /// </summary>
    private async Task ExecuteQueryAsync()
    {
        using (var scope = ConnectionScope.Get())
        {
            try
            {
                var rows = await scope.Connection.QueryAsync<dynamic>(new CommandDefinition(
                    _query,
                    _whereParameters,
                    scope.Transaction,
                    DbProperty.WebApp_Grid_Timeout,
                    flags: CommandFlags.Buffered,
                    cancellationToken: _grid.currentCancellationToken
                ));

                FillRecords(rows);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                if (!_grid.currentCancellationToken.IsCancellationRequested)
                    throw;
                return;
            }
        }
    }

    /// <summary>
    /// Adds the row data and the active view's relations-browsing flag to the fields sent to the
    /// client.
    /// </summary>
    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            view = RequestedView,
            rowCount = this.RowCount,
            rowsHtml = this.Html,
            htmlRowsList = this.HtmlRowsList,
            archive = this.Archive,
            stateString = this.StateString,
            viewRestored = this.ViewRestored,
            viewNewNotSaved = this.ViewNewNotSaved,
            additional = this.AdditionalParameters,
            relationsBrowsingEnabled = _grid.ActiveView.RelationsBrowsing,
            callback = this.Callback
        });
    }

    /// <summary>
    /// Clears the inherited archive months and where expression before formatting. FormatQuery must
    /// run before WrapQuery, and the temp-table wrapper goes around the already wrapped query last.
    /// </summary>
    private void BuildQuery()
    {
        _archiveMonths = 0;
        _whereExpression = "";

        // RequestedView must not be null here, which is why ExecuteAsync runs UpdateRequestedView
        // first.
        RequestedView.ForcedSortExpression = "[RelationType] ASC, [NodeId] ASC";

        _whereParameters = new DynamicParameters();
        FormatQuery();
        WrapQuery();

        _query = ObjectRelationsStaticModel.WrapQueryWithTempTable(_query, Models.AM.Object.ObjectRelationsGrid.IsActiveViewFilteredToDirectRelationsOnly(_grid));
    }

    /// <summary>
    /// Builds the browsing query and its parameters from the request's node values. Missing values
    /// become null for __parentGuid, 0 for the integers and false for __showRemoved.
    /// </summary>
    protected override void FormatQuery()
    {
        _query = ObjectRelationsStaticModel.GetBrowsingQuery();
        this.TryGetParameter("__parentGuid", out string parentGuid);
        this.TryGetParameter("__nodeId", out int id);
        this.TryGetParameter("__parentNodeId", out int parentId);
        this.TryGetParameter("__relationLevel", out int relationLevel);

        this.TryGetParameter("__showRemoved", out bool showRemoved);

        AddNodePropertiesToQuery("K_", false);

        // _grid must be an ObjectRelationsGrid; otherwise the cast throws InvalidCastException.
        _query = ((Models.AM.Object.ObjectRelationsGrid)_grid).ReplaceQueryMarks(_query);
        // The custom-column placeholder is replaced only after the query marks have been filled
        // in.
        _query = _query.Replace("[$SelectCustomColumns$]", SelectCustomColumns());

        _whereParameters.Add("curPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
        _whereParameters.Add("showRemoved", showRemoved, DbType.Boolean);
        _whereParameters.Add("parentGuid", parentGuid, DbType.String);
        _whereParameters.Add("nodeId", id, DbType.Int32);
        _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
        _whereParameters.Add("requiredRelationFieldWarning", Mimerex.WebApp.Resources.Localization.RequiredRelationFieldWarning, DbType.String);
        _whereParameters.Add("parentNodeId", parentId, DbType.Int32);
        // The query receives the level of the rows being loaded: __relationLevel 2 becomes 3, and
        // a missing level becomes 1.
        _whereParameters.Add("relationLevel", relationLevel + 1, DbType.Int32);
    }
}

/// <summary>
/// Loads one level of ticket relations in the same order as the object relations response: view
/// commands, then query build, then a cancellable Dapper query.
/// </summary>
public class GetTicketRelationsCallbackResponse : SelectCallbackResponse
{
    public GetTicketRelationsCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid)
    {
    }

    public override async Task ExecuteAsync()
    {
        this.UpdateRequestedView();
        BuildQuery();

        await ExecuteQueryAsync();
    }

    /// <summary>
    /// Uses the same cancellation handling as the object relations response, and FillRecords
    /// receives the buffered rows.
    /// </summary>
    private async Task ExecuteQueryAsync()
    {
        using (var scope = ConnectionScope.Get())
        {
            try
            {
                var rows = await scope.Connection.QueryAsync<dynamic>(new CommandDefinition(
                    _query,
                    _whereParameters,
                    scope.Transaction,
                    DbProperty.WebApp_Grid_Timeout,
                    flags: CommandFlags.Buffered,
                    cancellationToken: _grid.currentCancellationToken
                ));

                FillRecords(rows);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                if (!_grid.currentCancellationToken.IsCancellationRequested)
                    throw;
                return;
            }
        }
    }

    public override string GetJson()
    {
        return JsonConvert.SerializeObject(new
        {
            view = RequestedView,
            rowCount = this.RowCount,
            rowsHtml = this.Html,
            htmlRowsList = this.HtmlRowsList,
            archive = this.Archive,
            stateString = this.StateString,
            viewRestored = this.ViewRestored,
            viewNewNotSaved = this.ViewNewNotSaved,
            additional = this.AdditionalParameters,
            relationsBrowsingEnabled = _grid.ActiveView.RelationsBrowsing,
            callback = this.Callback
        });
    }

    private void BuildQuery()
    {
        _archiveMonths = 0;
        _whereExpression = "";

        // As with object relations, this needs RequestedView set by UpdateRequestedView.
        RequestedView.ForcedSortExpression = "[RelationName] ASC, [iHdTicketId] ASC";

        _whereParameters = new DynamicParameters();
        FormatQuery();
        WrapQuery();

        // Temp table #t is created and filled from ftRelations before the main query and dropped
        // after it, all in one command. The @iHdTicketId and @curPersonId values it uses are added
        // in FormatQuery.
        var inner = "create table #t (id int) insert #t SELECT iHdTicketId FROM ftRelations(@iHdTicketId, @curPersonId, 1)";

        _query = inner + _query + " drop table #t";
    }

    /// <summary>
    /// Missing values default as for object relations: a null GUID string, 0 for the integers and
    /// false for __showRemoved.
    /// </summary>
    protected override void FormatQuery()
    {
        _query = RelationsStaticModel.QueryForRows(SelectCustomColumns());
        // _grid must be a TicketsGrid; otherwise the cast throws InvalidCastException.
        _query = ((Models.Tickets.TicketsGrid)_grid).ReplaceQueryMarks(_query);

        this.TryGetParameter("__parentGuid", out string parentGuid);
        this.TryGetParameter("__ticketId", out int id);
        this.TryGetParameter("__parentTicketId", out int parentId);
        this.TryGetParameter("__relationLevel", out int relationLevel);

        this.TryGetParameter("__showRemoved", out bool showRemoved);

        _whereParameters.Add("curPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
        _whereParameters.Add("showRemoved", showRemoved, DbType.Boolean);
        _whereParameters.Add("parentGuid", parentGuid, DbType.String);
        _whereParameters.Add("iHdTicketId", id, DbType.Int32);
        _whereParameters.Add("parentTicketId", parentId, DbType.Int32);
        // Same level step as for object relations: __relationLevel 0 or missing gives 1.
        _whereParameters.Add("relationLevel", relationLevel + 1, DbType.Int32);
        // Carries the same current person id as curPersonId, under the name the query expects.
        _whereParameters.Add("iLoginPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
        _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
        _whereParameters.Add("TicketMarkBehavior", CurrentUserSettings.TicketMarkBehavior.Value, DbType.Int32);
        _whereParameters.Add("HaveAnySectionAnyRole", PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole(), DbType.Boolean);
    }
}
