/*
 * Writes one grid data cell as HTML into a shared StringWriter. RenderCell emits a td with a state
 * class, then an inner div with content classes, an alignment style and extra attributes, then the
 * cell body. The body comes from a Razor partial view: the column's own ViewName if it has one,
 * otherwise a default view picked from its SQL type, rendered synchronously into the same writer.
 * Resolved views are kept in a dictionary supplied by the caller, so repeated cells of a column
 * reuse one lookup. Rendering errors do not propagate; their message is written as the cell text.
 */
using Mimerex.WebApp.Models.Grid.Callbacks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Collections.Generic;
using System.IO;

namespace Mimerex.WebApp.Models.Grid
{
    /// <summary>
    /// Keeps no per-cell state, so one instance can render every cell of a render pass; all output
    /// goes to the writer given at construction, in call order.
    /// </summary>
    public class CellHelper
    {
        private readonly StringWriter writer;
        private readonly WebGrid grid;
        private readonly ControllerContext context;
        /// <summary>
        /// Keyed by view name and may be null, in which case every lookup resolves the view again.
        /// Entries last as long as the caller keeps the dictionary.
        /// </summary>
        private readonly Dictionary<string, IView> viewCache;

        public CellHelper(StringWriter writer, WebGrid grid, ControllerContext context, Dictionary<string, IView> viewCache)
        {
            this.writer = writer;
            this.grid = grid;
            this.context = context;
            this.viewCache = viewCache;
        }

        /// <summary>
        /// For a column with no flags, custom class or special view the output is &lt;td
        /// class="data"&gt;&lt;div class="cell-content" style=" text-align:
        /// left;"&gt;…&lt;/div&gt;&lt;/td&gt;.
        /// </summary>
        public void RenderCell(Column col, IDictionary<string, object> rowDict)
        {
            writer.Write(@"<td class=""data");
            writer.Write(GetTdClasses(col));
            writer.Write(@""">");
            RenderCellContentDiv(col, rowDict);
            writer.Write(@"</td>");
        }

        /// <summary>
        /// The div's attributes come from CellClasses, CellStyle and AdditionalParams.
        /// AdditionalParams supplies its own leading space, while CellStyle relies on the space
        /// written just before it.
        /// </summary>
        private void RenderCellContentDiv(Column col, IDictionary<string, object> rowDict)
        {
            writer.Write(@"<div ");
            writer.Write(CellClasses(col, rowDict));
            writer.Write(@" ");
            writer.Write(CellStyle(col));
            writer.Write(AdditionalParams(col));
            writer.Write(@">");
            RenderCellHtml(col, rowDict);
            writer.Write(@"</div>");
        }

        /// <summary>
        /// Returns only one class, checked in order: a permanent checkbox column wins over an
        /// editable one, and CustomClass is used only when neither flag is set. The leading space
        /// keeps it apart from "data".
        /// </summary>
        private static string GetTdClasses(Column col)
        {
            if (col.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox))
                return " selectBoxCell";

            if (col.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfEditValue))
                return " cell-editable";

            if (!string.IsNullOrEmpty(col.Definition.CustomClass))
                return " "+col.Definition.CustomClass;

            return string.Empty;
        }

        /// <summary>
        /// Forces left-to-right text direction only for the FabricIconStringCell view; every other
        /// view gets no extra attribute.
        /// </summary>
        private static string AdditionalParams(Column col)
        {
            if(col.Definition.ViewName == "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml")
                    return " dir=\"ltr\"";

            return string.Empty;
        }

        private static string ContentWrap(Column col)
        {
            if (col.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfWrapText))
                return " cell-wrap";

            return "";
        }

        /// <summary>
        /// Gives, for example, style=" text-align: right;" when the right-align flag is set.
        /// </summary>
        private static string CellStyle(Column col)
        {
            return "style=\"" + CellAlign(col) + "\"";
        }

        /// <summary>
        /// Always starts with cell-content; the wrap class and the view-specific class follow, each
        /// with its own leading space, for example class="cell-content cell-wrap
        /// cell-string-custom".
        /// </summary>
        private string CellClasses(Column col, IDictionary<string, object> rowData)
        {
            return "class=\"cell-content" + ContentWrap(col) + CellAdditionalClasess(col, rowData) + "\"";
        }

        /// <summary>
        /// Views that share the cell-string-custom class; StringCell is listed both as a full path
        /// and in short form, so either spelling of ViewName matches.
        /// </summary>
        private static readonly HashSet<string> CustomStringsCells = new HashSet<string>() { "~/Views/Shared/Grid/Cells/StringCell.cshtml", "Grid/Cells/StringCell", "~/Views/Shared/Grid/Cells/SectionCell.cshtml", "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml" };
        /// <summary>
        /// Picks at most one class from the column's ViewName. CustomClass is used only when the
        /// view is none of the special ones, so with a plain view the same custom class can appear
        /// on both the td and the div.
        /// </summary>
        private string CellAdditionalClasess(Column col, IDictionary<string, object> rowData)
        {
            if (CustomStringsCells.Contains(col.Definition.ViewName)) // muze se hodit i jeste nejaky dalsi
                return " cell-string-custom";
            else if (col.Definition.ViewName == "~/Views/Shared/Grid/Cells/RelationsCell.cshtml")
                return " relation-browsing-cell";
            else if (col.Definition.ViewName == "~/Views/Shared/Grid/Cells/PortraitCell.cshtml")
                return " mimerex-avatar-grid-cell";
            else if (col.Definition.ViewName == "~/Views/Shared/Grid/Cells/CheckboxCell.cshtml")
                return " CheckBoxCellDiv";
            else if (col.Definition.ViewName == "~/Views/Shared/Grid/Cells/NodePropertyValue.cshtml")
                return " cell-node-property-value";
            else if (col.Definition.ViewName == "~/Views/Shared/Grid/Cells/CustomHtmlCell.cshtml")
            {
                // For custom HTML cells the class comes from the AddClass entry of the parameters
                // the grid supplies for this column and row; without parameters no class is added.
                var customViewParameters = grid.CustomViewParameters(col.Definition.DisplayDbColumn, rowData);
                if (customViewParameters != null)
                    return $" {customViewParameters["AddClass"]}";
                else
                    return string.Empty;
            }
            else if (!string.IsNullOrEmpty(col.Definition.CustomClass))
                return " " + col.Definition.CustomClass;

            return string.Empty;
        }

        /// <summary>
        /// Center is checked before right, so a column with both bits set is centered; left,
        /// default or no alignment flag all give left.
        /// </summary>
        public static string CellAlign(Column col)
        {
            string align = "left";

            if (col.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter))
                align = "center";
            else if (col.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight))
                align = "right";

            return " text-align: " + align + ";";
        }

        /// <summary>
        /// A column that is hidden and lacks gccfAlwaysFetch renders nothing, so its div stays
        /// empty. An explicit ViewName takes precedence over the type-based default view.
        /// </summary>
        public void RenderCellHtml(Column col, IDictionary<string, object> rowDict)
        {
            if (col.Definition.Display || col.Definition.Flags.HasFlag(ColumnDefinition.EGridListHeaderDataFlag.gccfAlwaysFetch))
            {
                if (!string.IsNullOrEmpty(col.Definition.ViewName))
                    RenderView(col, rowDict);
                else
                    RenderDefaultView(col, rowDict);
            }
        }

        private void RenderDefaultView(Column col, IDictionary<string, object> rowData)
        {
            // Without a controller context no view can be resolved, so the cell stays empty.
            if (context == null)
                return;

            var viewName = col.Definition.DefaultViewName;

            try
            {
                // A null value (with no visual default) switches to the empty cell view whatever the
                // column type; a missing key throws and ends up as message text in the cell.
                var value = rowData[col.Definition.DisplayDbColumn] ?? col.Definition.VisualDefaultValue;
                if (value == null)
                    viewName = "Grid/Cells/EmptyCell";

                // A view that cannot be found leaves the cell empty instead of writing an error.
                var view = GetViewByName(viewName);
                if (view == null)
                    return;

                // The view data has no model; the default views read the cell only through the
                // keys set below.
                ViewDataDictionary viewData = new ViewDataDictionary<IDictionary<string, object>>(new Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), new Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary());

                viewData["value"] = value;
                viewData["_ColumnName"] = col.Definition.DisplayDbColumn;
                viewData["_Flags"] = col.Definition.Flags;
                viewData["precision"] = col.Definition.Precision;
                // ViewContext requires a temp data dictionary, so a new one is built for each
                // cell.
                TempDataDictionary td = new TempDataDictionary(context.HttpContext, new SessionStateTempDataProvider(null));

                ViewContext view_context = new ViewContext(context, view, viewData, td, writer, new HtmlHelperOptions());
                // Rendering runs synchronously, so the view's output is in the writer before
                // RenderCellContentDiv writes the closing div.
                view.RenderAsync(view_context).GetAwaiter().GetResult();
            }
            catch (System.Exception e)
            {
                // Any failure becomes the exception message as cell text, so one broken cell does
                // not stop the rest of the grid.
                writer.Write(e.Message);
            }
        }

        /// <summary>
        /// Unlike the default view, the whole row dictionary becomes the view's model, so a custom
        /// view can read any column of the row.
        /// </summary>
        private void RenderView(Column col, IDictionary<string, object> rowData)
        {
            if (context == null || string.IsNullOrEmpty(col.Definition.ViewName))
                return;

            try
            {
                var view = GetViewByName(col.Definition.ViewName);
                if (view == null)
                    return;

                var model = new ViewDataDictionary<IDictionary<string, object>>
                    (new Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), new Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary());

                // Copies the empty view data and sets rowData as its model.
                var viewData = new ViewDataDictionary<IDictionary<string, object>>(model, rowData);
                viewData["_ColumnName"] = col.Definition.DisplayDbColumn;
                viewData["_Flags"] = col.Definition.Flags;

                // Grid-supplied parameters are added with Add, which throws if a key is already
                // present, for example _ColumnName. That error is caught below and shown as the
                // cell text.
                var customViewParameters = grid.CustomViewParameters(col.Definition.DisplayDbColumn, rowData);
                if (customViewParameters != null)
                {
                    foreach (var viewParameter in customViewParameters)
                    {
                        viewData.Add(viewParameter.Key, viewParameter.Value);
                    }
                }

                TempDataDictionary td = new TempDataDictionary(context.HttpContext, new SessionStateTempDataProvider(null));

                ViewContext view_context = new ViewContext(context, view, viewData, td, writer, new HtmlHelperOptions());
                view.RenderAsync(view_context).GetAwaiter().GetResult();
            }
            catch (System.Exception e)
            {
                writer.Write(e.Message);
            }
        }

        /// <summary>
        /// On a miss the view is resolved through SelectCallbackResponse.GetPartialView and cached,
        /// even when the result is null, so a missing view is looked up only once per cache.
        /// </summary>
        private IView GetViewByName(string viewName)
        {
            if (viewCache == null || !viewCache.TryGetValue(viewName, out IView view))
            {
                view = SelectCallbackResponse.GetPartialView(viewName, context);
                viewCache?.Add(viewName, view);
            }

            return view;
        }
    }
}
