/*
 * Base MVC controller that carries a site id and app id and, after each action, fills ViewBag with
 * layout flags taken from cookies, the query string, request items and device detection. Defaults
 * go in first so that flags an action set itself survive, and then overrides for heading-less
 * display, the Outlook add-in and mobile devices are layered on top. Helpers render partial views
 * to strings, pick empty-result views by a form flag, report the upload limit and reset the
 * response with a status code.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Primitives;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text.Json;

using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.Json;

namespace Mimerex.WebApp.Infrastructure;

[ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
public class Controller : Microsoft.AspNetCore.Mvc.Controller
{
    public string SiteId { get; private set; }
    public AppIds AppId { get; set; }

    public Controller(string siteId, AppIds appId) : base(){
        this.SiteId = siteId;
        this.AppId = appId; 
    }

    public override void OnActionExecuted(ActionExecutedContext filterContext)
    {
        base.OnActionExecuted(filterContext);

        // Runs after the action but before its result executes, so the view sees these values and
        // can still read anything the action put in ViewBag.
        FillViewBags();
    }

    private void FillViewBags()
    {
        ViewBag.MaxFileSize = GetMaxFileSize();

        // The null-coalescing form fills only unset entries, so an action that set a flag
        // explicitly keeps its value.
        ViewBag.NoNav = ViewBag.NoNav ?? false;
        ViewBag.NoSearch = ViewBag.NoSearch ?? false;
        ViewBag.OutlookAddin = ViewBag.OutlookAddin ?? false;
        ViewBag.MobileDevice = ViewBag.MobileDevice ?? false;
        ViewBag.NoBreadcumberNavigation = ViewBag.NoBreadcumberNavigation ?? false;
        ViewBag.Admin = ViewBag.Admin ?? false;
        ViewBag.ShowNavigation = ViewBag.ShowNavigation ?? true;
        ViewBag.ShowImportantNews = ViewBag.ShowImportantNews ?? true;
        ViewBag.ShowNavBar = ViewBag.ShowNavBar ?? true;
        ViewBag.ShowCommandsBar = ViewBag.ShowCommandsBar ?? true;
        
        ViewBag.SiteId = SiteId;
        ViewBag.AppId = AppId;

        // The cookie must equal "True" exactly. For DisplayMode only the first comma-separated
        // value counts: "NoHeading,Print" matches, but "Print,NoHeading" does not.
        if (this.HttpContext.Request.Cookies["NoHeading"] == bool.TrueString || 
            (this.HttpContext.Request.Query["DisplayMode"].Count > 0 && this.HttpContext.Request.Query["DisplayMode"].ToString().Split(',')[0] == "NoHeading"))
        {
            ViewBag.NoNav = true;
            ViewBag.ShowImportantNews = false;
            ViewBag.ShowNavBar = false;
            ViewBag.ShowCommandsBar = false;
            ViewBag.ShowNavigation = false;
        }

        if (this.HttpContext != null && this.HttpContext.IsOutlookAddin())
        {
            ViewBag.OutlookAddin = true;
            ViewBag.NoSearch = true;
            ViewBag.ShowNavBar = false;
            ViewBag.ShowNavigation = false;
        }

        if (this.HttpContext?.Items["MobileDevice"] != null && (bool)this.HttpContext.Items["MobileDevice"])
        {
            ViewBag.MobileDevice = true;
        }

        // Computed only after both the Outlook and mobile checks, so it reflects their overrides.
        ViewBag.MobileDeviceOrOA = ViewBag.MobileDevice || ViewBag.OutlookAddin;

        ViewBag.GATrackingCode = GoogleAnalyticsModel.GetInstance().GetTrackingCode();
        ViewBag.Device = this.GetDeviceType();
        ViewBag.ShowGridInCompactMode = true;

        // The DisplayMode check uses Contains, so "Print,NoHeading" hides the feedback placeholder
        // even though it did not trigger the heading-less block above. Popup must equal "True"
        // exactly to suppress it.
        ViewBag.ShowFeedbackPlaceholder = !this.IsAjaxRequest && this.HttpContext?.User?.Identity?.IsAuthenticated == true && ViewBag.NoNav != true && this.HttpContext?.Request?.Query["Popup"].ToString() != bool.TrueString && this.HttpContext?.Request?.Query["DisplayMode"].ToString().Contains("NoHeading") != true;
    }

    [NonAction]
    public string GetDeviceType()
    {
        return this.HttpContext.GetDeviceType();
    }

    protected bool IsStringFieldHtml(string name)
    {
        // Looks up a companion parameter named after the field, such as "Body.IsHtml" for "Body".
        // A missing value gives false.
        if (this.HttpContext == null || this.HttpContext.Request == null || this.HttpContext.Request.HttpContext.GetParam(name + ".IsHtml") == null) { return false; }
        return this.HttpContext.GetParam(name + ".IsHtml").Equals("true", StringComparison.CurrentCultureIgnoreCase);
    }

    protected bool IsAjaxRequest
    {
        get
        {
            return Request.Headers["X-Requested-With"] == "XMLHttpRequest";
        }
    }

    [NonAction]
    public string RenderPartialView(string viewName, object model, ViewDataDictionary viewData)
    {
        // An empty name falls back to the current action's name.
        if (string.IsNullOrEmpty(viewName))
            viewName = ControllerContext.ActionDescriptor.ActionName;

        // The model is written into whichever dictionary is used, so passing null overwrites the
        // controller's own ViewData.Model.
        var data = viewData ?? ViewData;
        data.Model = model;
        using (var sw = new StringWriter())
        {
            var view = SelectCallbackResponse.GetPartialView(viewName, this.ControllerContext);
            // Returns a message string instead of throwing, so callers receive it as rendered
            // output.
            if (view == null) return "A view with the name " + viewName + " could not be found";
        
            var viewContext = new ViewContext(ControllerContext, view, data, TempData, sw, new HtmlHelperOptions());

            // Blocks on the asynchronous render so the method can return a plain string.
            view.RenderAsync(viewContext).GetAwaiter().GetResult();

            return sw.GetStringBuilder().ToString();
        }
    }

    [NonAction]
    public ViewResult PView(object model)
    {
        return base.View(model);
    }

    public bool IsDrawerRequest
    {
        get
        {
            bool value;
            // True only for form posts whose Drawer field parses as a boolean true
            // (case-insensitive). A missing or unparsable value gives false.
            return Request.HasFormContentType && bool.TryParse((string)Request.Form["Drawer"], out value) && value;
        }
    }

    [NonAction]
    public ViewResult EmptyResultView(EmptyResultModel model = null)
    {
        return this.IsDrawerRequest ? View("DrawerEmpty", model) : View("PopupEmpty", model);
    }

    [NonAction]
    public PartialViewResult PPartialView(string name, object model)
    {
        return base.PartialView(name, model);
    }

    protected long GetMaxFileSize()
    {
        // Converts bytes to kilobytes with integer division, e.g. 30,000,000 bytes gives 29296. A
        // null limit (unlimited) propagates and falls back to 10240.
        long? size = this.HttpContext.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize / 1024;
        return size ?? 10240;
    }

    protected void SetStatusCode(HttpStatusCode code)
    {
        // Discards any headers and body already buffered. Disabling status code pages keeps that
        // middleware from replacing the response with its own page for this code.
        this.HttpContext.Response.Clear();

        var statusCodePagesFeature = this.HttpContext.Features.Get<IStatusCodePagesFeature>();
        if (statusCodePagesFeature != null)
        {
            statusCodePagesFeature.Enabled = false;
        }

        this.HttpContext.Response.StatusCode = (int)code;
    }
}
