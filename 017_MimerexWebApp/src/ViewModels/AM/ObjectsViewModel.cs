/*
 * Prepares the objects page: selected ids, tree nodes and a grid whose active view is built here.
 * Each PrepareViewModelWithGridView overload creates a new ObjectsGrid, adds at most one unsaved
 * view to it and records the recycle bin's node id. One overload builds a view from a state
 * string, filtered by txtPath to the selected object and its subtree. The other builds a
 * created-objects view with a Created column set to the given object's creation time.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Linq;
using System.Globalization;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class ObjectsViewModel
    {
        public List<int> SelectedObjectIds { get; set; } = new List<int>();

        public IEnumerable<ObjectsTreeViewModel> Objects { get; set; }

        public ObjectTreePurpose Purpose { get; set; } = ObjectTreePurpose.Default;

        public ObjectsGrid Grid { get; set; }

        public TicketDetailsModel TicketDetails { get; set; }

        public int RecycleBinId { get; set; }

        public int ResultsCount { get; set; }

        public bool ShowSearchWarning { get; set; }

        public bool AfterSearch { get; set; }

        public string SearchedText { get; set; }

        /// <param name="selectedObjectId">Object detail</param>
        /// <param name="stateString">in form "columns sortings anotherColumnsState"</param>
        public void PrepareViewModelWithGridView(int selectedObjectId, string stateString)
        {
            Grid = new ObjectsGrid();

            // The id is appended rather than replacing earlier ones, and
            // AddViewToGridByStateString reads only the first id, so an id already in the list
            // takes precedence.
            this.SelectedObjectIds.Add(selectedObjectId);

            AddViewToGridByStateString(stateString);

            RecycleBinId = Mimerex.API.AM.Object.GetSpecialObject(ObjectClass.Code.RecycleBin).intNodeId;
        }

        public void PrepareViewModelWithGridView(int filterId)
        {
            Grid = new ObjectsGrid();            

            this.AddViewWithCreatedFilter(filterId);

            RecycleBinId = Mimerex.API.AM.Object.GetSpecialObject(ObjectClass.Code.RecycleBin).intNodeId;
        }

        private void AddViewWithCreatedFilter(int filterId)
        {
            // The view is named after the parent of the filterId object. A missing object, or one
            // with no parent, falls back to the tree root label.
            var objectInfo = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, filterId);
            string objectName;

            if (objectInfo != null && objectInfo.lintParentId.HasValue)
            {
                objectName = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, objectInfo.lintParentId.Value)?.txtName;
            }
            else
            {
                objectName = Localization.TreeRoot;
            }
           
            string gridState = Localization.AM_ObjectsTable_StateString;

            var view = new View(Grid, gridState);
            view.Index = Grid.Views.Count();
            view.ViewId = System.Guid.NewGuid();
            view.Changed = true;
            view.Name = objectName + " - " + Localization.CreatedObjects + "*";

            // A cloned culture can be changed without affecting the thread's culture. Replacing h
            // with HH turns "h:mm:ss tt" into "HH:mm:ss tt", and the AM/PM text is removed
            // afterwards.
            var culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

            // use 24h time
            culture.DateTimeFormat.LongTimePattern = culture.DateTimeFormat.LongTimePattern.Replace("h", "HH");

            // Null when objectInfo or its Created value is missing, as the name lookup above
            // allows a missing object.
            var createdDateString = objectInfo?.Created?.ToUserLocal().ToString("G", culture)
                // remove meridien
                .Replace(" AM", "").Replace(" PM", "");

            // A Created column is added only when the state string has none and a creation time is
            // known, so an existing Created column keeps its own settings.
            var createdColumn = view.VisibleColumns.FirstOrDefault(x => x.Definition.DisplayDbColumn == ObjectsGrid.ColumnIds.Created.ToString());
            if (createdColumn == null && createdDateString != null)
            {
                view.AddColumn(ObjectsGrid.ColumnIds.Created.ToString(), Grid, createdDateString);                
            }

            Grid.ActiveView = view;
            Grid.Views.Add(view);
        }

        private void AddViewToGridByStateString(string stateString)
        {
            // FirstOrDefault gives 0 for an empty list, and whether the lookup finds an object
            // decides whether any view is added.
            var selObjectId = this.SelectedObjectIds.FirstOrDefault();
            var selObject = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, selObjectId);
            
            if (selObject != null)
            {
                // Placeholders are filled with HTML-encoded values. @objectPathName joins path and
                // name with a slash, or is just the name at the root; for example, path A/B and
                // name C give A/B/C.
                stateString = stateString.Replace("@objectName", WebUtility.HtmlEncode(selObject.txtName));
                stateString = stateString.Replace("@objectPathName", WebUtility.HtmlEncode((string.IsNullOrEmpty(selObject.txtPath) ? "" : selObject.txtPath + "/") + selObject.txtName));
            }

            // With no object found, the method adds no view and sets no active view.
            if (selObject == null)
            {
                return;
            }

            var view = new View(Grid, stateString);
            view.Index = Grid.Views.Count();
            view.ViewId = System.Guid.NewGuid();
            view.Changed = true;

            // The view is named after the selected object.
            view.Name = selObject.txtName + "*";
   
            string txtPathFilter = string.Empty;
             // Double quotes are backslash-escaped so names can sit inside the quoted filter
             // terms.
             string txtName = selObject.txtName.Replace("\"", "\\\"");
            string txtPath = (selObject.txtPath ?? "").Replace("\"", "\\\"");
            if (string.IsNullOrEmpty(selObject.txtPath))
            {
                txtPathFilter = $"\"{txtName}\" or \"{txtName}/*\" or \"/{txtName}\" or \"/{txtName}/*\"";
            }
            else
            {
                txtPathFilter = $"\"{txtPath}/{txtName}\" or \"{txtPath}/{txtName}/*\"";
            }

            var txtPathColumn = view.VisibleColumns.FirstOrDefault(x => x.Definition.DisplayDbColumn == "txtPath");
            if (txtPathColumn == null)
            {
                view.AddColumn("txtPath", Grid, txtPathFilter);
            }
            else
            {
                // A txtPath filter already present in the state string is kept, quoted and ANDed
                // with the subtree terms.
                var filter = txtPathColumn.Filter;
                if (!string.IsNullOrEmpty(filter))
                {
                    txtPathColumn.Filter = $"(\"{filter}\") and ({txtPathFilter})";
                }
                else
                {
                    txtPathColumn.Filter = txtPathFilter;
                }
            }

            Grid.ActiveView = view;
            Grid.Views.Add(view);
        }
    }
}
