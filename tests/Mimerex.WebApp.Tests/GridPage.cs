/*
 * Turns a rendered grid page into the grid's first select callback and returns the callback's
 * parsed JSON answer. FirstSelectAsync reads the data attributes of the grid container and builds
 * a CallbackModel from the view JSON. It then calls GridController.CallbackAsync with a new
 * controller context on the site's HttpContext. Callers read rowsHtml and rowCount from the
 * result.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A rendered grid page as its client script (wwwroot/js/grid.js) takes it: the grid's container
/// (DisplayTemplates/Grid) gives the grid's class, view and parameters, and the script's first select
/// is posted to GridController's callback (called directly, behind the licence check) as the script
/// posts it; the answer holds the rows.
/// </summary>
static class GridPage
{
    public static async Task<JObject> FirstSelectAsync(ViewRendering site, string html)
    {
        // Only the first container is read, and its tag must carry the id before the class for the
        // pattern to match.
        var container = Regex.Match(html, "<div id=\"[^\"]*\" class=\"alvaogrid\"([^>]*)>");
        Assert.True(container.Success, "the page holds no grid container");
        // The JSON sits HTML-encoded in the attributes, so it is decoded first. A missing
        // attribute gives an empty string, which JObject.Parse then rejects.
        string Data(string name) => WebUtility.HtmlDecode(Regex.Match(container.Groups[1].Value, $"data-{name}=\"([^\"]*)\"").Groups[1].Value);
        var options = JObject.Parse(Data("options"));
        var view = JObject.Parse(Data("view"));
        var parameters = JObject.Parse(Data("parameters")).ToObject<Dictionary<string, string>>()!;
        // The view's id also goes into the parameters under __setViewId, alongside viewId.
        parameters["__setViewId"] = (string)view["ViewId"]!;

        // When the view JSON lacks a value, defaults are used: index 0, filter off, column width
        // 100, no sort (the default direction and order -1), and a values filter of 0.
        var model = new CallbackModel
        {
            name = (string)options["className"],
            callback = "select",
            command = "show",
            viewId = (Guid)view["ViewId"]!,
            viewName = (string)view["Name"],
            viewIndex = (int?)view["Index"] ?? 0,
            filterActive = (bool?)view["FilterActive"] ?? false,
            unpinned = (bool?)view["Unpinned"] ?? false,
            additionalData = parameters,
            fields = view["Columns"]!.Select(c => new CallbackModel.Field
            {
                id = (string)c["Definition"]!["Id"],
                dbName = (string)c["Definition"]!["DisplayDbColumn"],
                width = (int?)c["Width"] ?? 100,
                filter = (string)c["Filter"],
                sort = c["Sort"] is JObject sort ? sort["Direction"]!.ToObject<SortDirection>() : default,
                sortOrder = c["Sort"] is JObject order ? (int)order["Order"]! : -1,
                valuesFilter = (int?)c["ValuesFilter"] ?? 0,
            }).ToList(),
        };

        var controller = site.Get<GridController>();
        // The context is built on the site's HttpContext so that the callback runs as the
        // signed-in person.
        controller.ControllerContext = new ControllerContext(new ActionContext(site.HttpContext, new RouteData(), new ControllerActionDescriptor()));
        // Any result other than a ContentResult fails the test.
        var result = Assert.IsType<ContentResult>(await controller.CallbackAsync(model, CancellationToken.None));
        return JObject.Parse(result.Content);
    }
}
