using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Mimerex.WebApp.Models.Grid
{
    /// <summary>
    /// One view of a grid: its name, the columns it shows with their filter, sort and width, and
    /// whether it is pinned or shared. It is read from and written to the "View" node of the grid's
    /// state XML, and sent to the browser as JSON.
    /// </summary>
    public class View
    {
        public static readonly string SharedViewsCacheId = "WebGrid.SharedViews";
        public static readonly string SharedViewsForUserCacheId = "WebGrid.SharedViewsForUser";

        /// <summary>
        /// A shared view's definition: a ProfileValue row of no person under this name.
        /// </summary>
        private static string SharedViewValueName(int sharedViewId) => @"WebApp\SharedView\" + sharedViewId;

        [JsonIgnore]
        private readonly WebGrid _grid;

        public Guid ViewId { get; set; }
        public string Name { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// Personal views (0) come before the shared ones (1) when the indexes are renumbered.
        /// </summary>
        public int SortOrder { get; set; }
        public bool Changed { get; set; }
        public bool FilterActive { get; set; }
        public bool Unpinned { get; set; }
        public bool ShowUnpinned { get; set; }
        public bool ShowTiles { get; set; }
        public bool DetailHorizontal { get; set; }
        public bool RelationsBrowsing { get; set; }
        public bool UnreadTicketsCountEnabled { get; set; }
        public int? UnreadTicketsCountCached { get; set; }
        public int SharedViewId { get; set; }
        public int OwnerPersonId { get; set; }
        public string OwnerPersonName { get; set; }

        /// <summary>
        /// The columns the view shows, in their order.
        /// </summary>
        public List<Column> Columns { get; set; } = new List<Column>();

        /// <summary>
        /// When set, the rows are ordered by this expression instead of the view's sort.
        /// </summary>
        [JsonIgnore]
        public string ForcedSortExpression { get; set; }

        [JsonIgnore]
        public List<Column> VisibleColumns => Columns.Where(c => c.Definition.Display).ToList();

        /// <summary>
        /// The shown columns, then the grid's data columns and key column the rows need although
        /// no cell shows them; each database column once.
        /// </summary>
        [JsonIgnore]
        public List<Column> SelectableColumns
        {
            get
            {
                var result = new List<Column>(Columns);
                var names = new HashSet<string>(Columns.Select(c => c.Definition.DisplayDbColumn));
                var hidden = _grid.Columns.Where(d => !d.Display || d.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetch));
                if (_grid.KeyColumn != null)
                {
                    hidden = hidden.Prepend(_grid.KeyColumn);
                }
                foreach (var definition in hidden)
                {
                    if (!string.IsNullOrEmpty(definition.DisplayDbColumn) && names.Add(definition.DisplayDbColumn))
                    {
                        result.Add(new Column(definition));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// ORDER BY list: the forced expression, else the sorted columns in their sort order, else the
        /// grid's default; the key column closes a user-chosen order.
        /// </summary>
        [JsonIgnore]
        public string SortExpression
        {
            get
            {
                if (!string.IsNullOrEmpty(ForcedSortExpression))
                {
                    return ForcedSortExpression;
                }

                var sorted = Columns
                    .Where(c => c.Sort.Order > -1 && c.Sort.Direction != SortDirection.None)
                    .OrderBy(c => c.Sort.Order)
                    .ToList();

                if (!sorted.Any())
                {
                    return _grid.DefaultSortExpression();
                }

                var parts = new List<string>();
                foreach (var column in sorted)
                {
                    var direction = column.Sort.Direction == SortDirection.Ascending ? " ASC" : " DESC";
                    parts.AddRange(column.Definition.OrderBy.Split(',').Select(o => o.Trim() + direction));
                }

                var key = _grid.KeyColumn;
                if (key != null && !string.IsNullOrEmpty(key.DisplayDbColumn) && key.KeyInDefaultSort && !sorted.Any(c => c.Definition == key))
                {
                    parts.Add(key.EscapedDisplayDbColumn + " ASC");
                }

                return string.Join(", ", parts);
            }
        }

        /// <summary>
        /// The view the browser posted.
        /// </summary>
        public View(CallbackModel model, WebGrid grid)
        {
            _grid = grid;
            ViewId = model.viewId == Guid.Empty ? Guid.NewGuid() : model.viewId;
            Name = model.viewName;
            Index = model.viewIndex;
            SharedViewId = model.sharedViewId ?? 0;
            OwnerPersonId = model.sharedViewOwner;
            OwnerPersonName = model.sharedViewOwnerName;
            FilterActive = model.filterActive;
            Unpinned = model.unpinned;
            ShowTiles = model.showTiles;
            DetailHorizontal = model.detailHorizontal;
            Changed = true;

            foreach (var field in model.fields ?? new List<CallbackModel.Field>())
            {
                var definition = FindDefinition(field.id, field.dbName);
                if (definition != null && !Columns.Any(c => c.Definition == definition))
                {
                    Columns.Add(new Column(definition, field));
                }
            }

            // The switches the browser does not post stay as the known view had them.
            var known = grid.GetViewById(ViewId);
            if (known != null)
            {
                SortOrder = known.SortOrder;
                ShowUnpinned = known.ShowUnpinned;
                RelationsBrowsing = known.RelationsBrowsing;
                UnreadTicketsCountEnabled = known.UnreadTicketsCountEnabled;
                UnreadTicketsCountCached = known.UnreadTicketsCountCached;
            }
        }

        /// <summary>
        /// A view shared with the current person, read from its stored definition.
        /// </summary>
        public View(int sortOrder, SharedViewExtended sharedView, WebGrid grid)
        {
            _grid = grid;
            SortOrder = sortOrder;

            var node = LoadSharedViewNode(sharedView.id);
            if (node != null)
            {
                Load(node, clearViewId: false);
            }
            else
            {
                ViewId = Guid.NewGuid();
            }
            SharedViewId = sharedView.id;
            OwnerPersonName = sharedView.OwnerPersonName;
        }

        /// <summary>
        /// A "View" node of the grid's state XML. A node naming a shared view takes that view's
        /// stored definition when loadSharedViewsFromDb is set, keeping only its own pinning.
        /// </summary>
        public View(int sortOrder, XmlNode viewNode, WebGrid grid, bool loadSharedViewsFromDb = true, bool clearViewId = false)
        {
            _grid = grid;
            SortOrder = sortOrder;
            Load(viewNode, clearViewId);

            if (loadSharedViewsFromDb && SharedViewId > 0)
            {
                var sharedNode = LoadSharedViewNode(SharedViewId);
                if (sharedNode != null)
                {
                    bool unpinned = Unpinned;
                    int sharedViewId = SharedViewId;
                    Load(sharedNode, clearViewId: false);
                    Unpinned = unpinned;
                    SharedViewId = sharedViewId;
                }
            }
        }

        /// <summary>
        /// The selected (else the first) view of a stored grid state, given as a profile value
        /// ("#cpp:...") or as state XML.
        /// </summary>
        public View(WebGrid grid, string profileValue)
        {
            _grid = grid;
            var state = profileValue != null && profileValue.StartsWith("#cpp:") ? WebGrid.GetStateString(profileValue) : profileValue;
            var stateNode = grid.GetStateNode(state);
            var viewNodes = stateNode?.SelectNodes("View");
            XmlNode viewNode = null;
            if (viewNodes != null)
            {
                viewNode = viewNodes.Cast<XmlNode>().FirstOrDefault(n => WebGrid.GetBoolAttribute(n, "Selected", false))
                    ?? viewNodes.Cast<XmlNode>().FirstOrDefault();
            }

            if (viewNode != null)
            {
                Load(viewNode, clearViewId: true);
            }
            else
            {
                ViewId = Guid.NewGuid();
            }
        }

        private void Load(XmlNode viewNode, bool clearViewId)
        {
            Name = WebGrid.GetStringAttribute(viewNode, "View", "");
            var id = WebGrid.GetStringAttribute(viewNode, "ViewId", null);
            ViewId = !clearViewId && Guid.TryParse(id, out var viewId) ? viewId : Guid.NewGuid();
            SharedViewId = WebGrid.GetIntAttribute(viewNode, "SharedViewId", 0);
            OwnerPersonId = WebGrid.GetIntAttribute(viewNode, "OwnerPersonId", 0);
            OwnerPersonName = WebGrid.GetStringAttribute(viewNode, "OwnerPersonName", null);
            FilterActive = WebGrid.GetBoolAttribute(viewNode, "Filter", false);
            Unpinned = WebGrid.GetBoolAttribute(viewNode, "Unpinned", false);
            ShowUnpinned = WebGrid.GetBoolAttribute(viewNode, "ShowUnpinned", false);
            ShowTiles = WebGrid.GetBoolAttribute(viewNode, "ShowTiles", false);
            DetailHorizontal = WebGrid.GetBoolAttribute(viewNode, "DetailHorizontal", false);
            RelationsBrowsing = WebGrid.GetBoolAttribute(viewNode, "RelationsBrowsing", false);
            UnreadTicketsCountEnabled = WebGrid.GetBoolAttribute(viewNode, "UnreadTicketsCount", false);
            Index = WebGrid.GetIntAttribute(viewNode, "Index", Index);

            Columns = new List<Column>();
            foreach (XmlNode columnNode in viewNode.SelectNodes("Column"))
            {
                if (!WebGrid.GetBoolAttribute(columnNode, "Visible", false))
                {
                    continue;
                }

                var definition = FindDefinition(WebGrid.GetStringAttribute(columnNode, "Id", null), null, WebGrid.GetIntAttribute(columnNode, "ColumnId", int.MinValue));
                if (definition != null && definition.Display && !Columns.Any(c => c.Definition == definition))
                {
                    Columns.Add(new Column(definition, columnNode));
                }
            }
        }

        private ColumnDefinition FindDefinition(string id, string dbName, int index = int.MinValue)
        {
            ColumnDefinition definition = null;
            if (!string.IsNullOrEmpty(id))
            {
                definition = _grid.Columns.FirstOrDefault(d => d.Id == id);
            }
            if (definition == null && !string.IsNullOrEmpty(dbName))
            {
                definition = _grid.Columns.FirstOrDefault(d => d.DisplayDbColumn == dbName);
            }
            if (definition == null && index != int.MinValue && index >= 0)
            {
                definition = _grid.Columns.FirstOrDefault(d => d.Index == index);
            }
            return definition;
        }

        public bool IsColumnVisible(string dbColumn)
        {
            return Columns.Any(c => c.Definition.DisplayDbColumn == dbColumn);
        }

        /// <summary>
        /// Custom columns are named "prefix_column" (WebGrid.AddCustomColumns).
        /// </summary>
        public bool IsAnyCustomColumnVisible(string prefix)
        {
            return Columns.Any(c => c.Definition.DisplayDbColumn != null && c.Definition.DisplayDbColumn.StartsWith(prefix + "_"));
        }

        /// <summary>
        /// Shows the grid's column of that database name with the given filter, and turns the filter
        /// on.
        /// </summary>
        public void AddColumn(string dbColumn, WebGrid grid, string filter)
        {
            var definition = grid.Columns.FirstOrDefault(d => d.DisplayDbColumn == dbColumn);
            if (definition == null)
            {
                return;
            }

            Columns.Add(new Column(definition) { Filter = filter });
            FilterActive = true;
        }

        /// <summary>
        /// The view shows the columns of these ids in this order; a column already shown keeps its
        /// filter, sort and width.
        /// </summary>
        public void UpdateVisibleColumns(string[] columnIds)
        {
            var columns = new List<Column>();
            foreach (var id in columnIds.Select(i => i.Trim()).Where(i => i.Length > 0))
            {
                var column = Columns.FirstOrDefault(c => c.Definition.Id == id);
                if (column == null)
                {
                    var definition = FindDefinition(id, null);
                    if (definition == null || !definition.Display)
                    {
                        continue;
                    }
                    column = new Column(definition);
                }
                if (!columns.Contains(column))
                {
                    columns.Add(column);
                }
            }
            Columns = columns;
            Changed = true;
        }

        /// <summary>
        /// The "View" node: its settings, the shown columns, then the grid's other columns hidden.
        /// </summary>
        public XmlElement SaveState(XmlDocument doc)
        {
            XmlElement viewNode = doc.CreateElement("View");
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "View", Name ?? ""));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "ViewId", ViewId.ToString()));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "Index", Index.ToString()));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "SharedViewId", SharedViewId.ToString()));
            if (SharedViewId > 0)
            {
                viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "OwnerPersonId", OwnerPersonId.ToString()));
                viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "OwnerPersonName", OwnerPersonName ?? ""));
            }
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "Filter", FilterActive ? "1" : "0"));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "Unpinned", Unpinned ? "1" : "0"));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "ShowUnpinned", ShowUnpinned ? "1" : "0"));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "ShowTiles", ShowTiles ? "1" : "0"));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "DetailHorizontal", DetailHorizontal ? "1" : "0"));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "RelationsBrowsing", RelationsBrowsing ? "1" : "0"));
            viewNode.Attributes.Append(WebGrid.CreateAttribute(doc, "UnreadTicketsCount", UnreadTicketsCountEnabled ? "1" : "0"));

            foreach (var column in Columns)
            {
                viewNode.AppendChild(column.SaveState(doc));
            }

            foreach (var definition in _grid.Columns.Where(d => d.Display && d.Index >= 0 && !Columns.Any(c => c.Definition == d)))
            {
                viewNode.AppendChild(definition.Save(doc));
            }

            return viewNode;
        }

        #region Shared views

        public bool IsShared()
        {
            return SharedViewId > 0;
        }

        private static XmlNode LoadSharedViewNode(int sharedViewId)
        {
            using (var scope = ConnectionScope.Get())
            {
                var value = scope.Connection.Query<string>(
                    "select StringValue from ProfileValue where ValueName = @name and PersonId is null and [Backup] = 0",
                    new { name = SharedViewValueName(sharedViewId) }, scope.Transaction).FirstOrDefault();

                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                var doc = new XmlDocument();
                doc.LoadXml(value);
                return doc.DocumentElement;
            }
        }

        private void SaveSharedViewValue(ScopeInfo scope)
        {
            var doc = new XmlDocument();
            doc.AppendChild(SaveState(doc));
            var name = SharedViewValueName(SharedViewId);

            int updated = scope.Connection.Execute(
                "update ProfileValue set StringValue = @value where ValueName = @name and PersonId is null and [Backup] = 0",
                new { value = doc.OuterXml, name }, scope.Transaction);
            if (updated == 0)
            {
                scope.Connection.Execute(
                    "insert into ProfileValue (StringValue, PersonId, ValueName, [Backup]) values (@value, null, @name, 0)",
                    new { value = doc.OuterXml, name }, scope.Transaction);
            }
        }

        private static void SaveRecipients(ScopeInfo scope, int sharedViewId, List<int> groupIds, List<int> userIds)
        {
            scope.Connection.Execute("delete from SharedViewRecipient where SharedViewId = @sharedViewId", new { sharedViewId }, scope.Transaction);

            foreach (var roleId in groupIds ?? new List<int>())
            {
                scope.Connection.Execute("insert into SharedViewRecipient (SharedViewId, RoleId, PersonId) values (@sharedViewId, @roleId, null)",
                    new { sharedViewId, roleId }, scope.Transaction);
            }
            foreach (var personId in userIds ?? new List<int>())
            {
                scope.Connection.Execute("insert into SharedViewRecipient (SharedViewId, RoleId, PersonId) values (@sharedViewId, null, @personId)",
                    new { sharedViewId, personId }, scope.Transaction);
            }
        }

        private static void ClearSharedViewsCache()
        {
            CacheUtil.RemoveItem(SharedViewsCacheId);
            CacheUtil.RemoveItem(SharedViewsForUserCacheId);
        }

        /// <summary>
        /// Shares the view, owned by the current person, with these groups and users; returns the
        /// shared view's id.
        /// </summary>
        public int ChangeToSharedView(List<int> groupIds, List<int> userIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                int sharedViewId = scope.Connection.QuerySingle<int>(
                    "insert into SharedView (OwnerPersonId, GridName) values (@owner, @gridName); select cast(scope_identity() as int)",
                    new { owner = PersonPrincipal.CurrentPersonId, gridName = _grid.FullName }, scope.Transaction);

                SharedViewId = sharedViewId;
                SaveRecipients(scope, sharedViewId, groupIds, userIds);
                SaveSharedViewValue(scope);

                scope.CommitTransaction();
                ClearSharedViewsCache();
                return sharedViewId;
            }
        }

        /// <summary>
        /// Stores the view's current columns as the shared view's definition.
        /// </summary>
        public void UpdateSharedViewValue()
        {
            using (var scope = ConnectionScope.Get())
            {
                SaveSharedViewValue(scope);
            }
        }

        /// <summary>
        /// Drops the view's changes: it takes the shared view's stored definition again.
        /// </summary>
        public void RestoreSharedView()
        {
            var node = LoadSharedViewNode(SharedViewId);
            if (node == null)
            {
                return;
            }

            bool unpinned = Unpinned;
            int sharedViewId = SharedViewId;
            Load(node, clearViewId: false);
            Unpinned = unpinned;
            SharedViewId = sharedViewId;
            Changed = false;
        }

        public void DeleteSharedView()
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute("update SharedView set Removed = getutcdate() where id = @id", new { id = SharedViewId }, scope.Transaction);
            }
            ClearSharedViewsCache();
        }

        /// <summary>
        /// New recipients, and a new owner when one is given.
        /// </summary>
        public void UpdateSharedViewSettings(List<int> groupIds, List<int> userIds, int ownerPersonId)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                SaveRecipients(scope, SharedViewId, groupIds, userIds);

                if (ownerPersonId > 0)
                {
                    scope.Connection.Execute("update SharedView set OwnerPersonId = @ownerPersonId where id = @id",
                        new { ownerPersonId, id = SharedViewId }, scope.Transaction);
                    OwnerPersonId = ownerPersonId;
                    OwnerPersonName = scope.Connection.QueryFirstOrDefault<string>("select sPerson from tPerson where iPersonId = @ownerPersonId",
                        new { ownerPersonId }, scope.Transaction);
                }

                scope.CommitTransaction();
            }
            ClearSharedViewsCache();
        }

        #endregion
    }
}
