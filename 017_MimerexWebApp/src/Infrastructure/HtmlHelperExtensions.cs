/*
 * Razor view helpers: a Fluent message-bar validation summary, dropdowns with a read-only switch,
 * cached custom theme stylesheet links, hidden inputs that carry list properties back through
 * model binding, message preparation for the API, and script blocks collected from partial views.
 * Init must run at startup before any custom style rendering, because GetCustomStyleLinks reads
 * the static Configuration and Environment it stores; without it the lookup throws inside the try
 * and no links are produced. PartialSectionScripts and RenderPartialSectionScripts share state
 * through HttpContext.Items, so registration must happen earlier in the same request than
 * rendering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using Mimerex.API.Common.Model;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;

namespace Mimerex.WebApp.Infrastructure;

public static class HtmlHelperExtensions
{
    /// <summary>
    /// Key prefix for script templates in HttpContext.Items; RenderPartialSectionScripts accepts
    /// only keys made of this prefix followed by a GUID.
    /// </summary>
    private const string _partialViewScriptItemPrefix = "scripts_";

    /// <summary>
    /// Set by Init and null until then.
    /// </summary>
    private static IConfiguration Configuration;
    private static IWebHostEnvironment Environment;

    public static void Init(WebApplication app)
    {
        Configuration = app.Configuration;
        Environment = app.Environment;
    }

    public static IHtmlContent ValidationSummaryBootstrap(this IHtmlHelper helper) => helper.ValidationSummaryBootstrap(false);

    public static IHtmlContent ValidationSummaryBootstrap(this IHtmlHelper helper, bool excludeFieldsErrors)
    {
        var tag = new TagBuilder("fluent-message-bar");
        tag.Attributes.Add("intent", "error");
        tag.AddCssClass("validation-summary");

        var mbIconHelper = new TagBuilder("div");
        mbIconHelper.Attributes.Add("slot", "icon");
        mbIconHelper.AddCssClass("fluent-message-bar__icon--error");

        var mbIcon = new TagBuilder("div");
        mbIcon.AddCssClass("icon-ic_fluent_dismiss_circle_20_filled");

        mbIconHelper.InnerHtml.AppendHtml(mbIcon);

        var mbTextExt = new TagBuilder("fluent-text");
        mbTextExt.Attributes.Add("size", "200");

        // With excludeFieldsErrors, only entries with an empty key (model-level errors) are kept;
        // each error yields its message, else its exception's message, else an empty string.
        var errors = helper.ViewContext.ViewData.ModelState.Where(state => !excludeFieldsErrors || string.IsNullOrEmpty(state.Key)).SelectMany(state => state.Value.Errors.Select(error => string.IsNullOrEmpty(error.ErrorMessage) ? (error.Exception != null ? error.Exception.Message : string.Empty) : error.ErrorMessage));

        var count = errors.Count();
        // An empty summary is still rendered, marked with a modifier class so styling can hide it.
        if (count == 0)
        {
            tag.AddCssClass("validation-summary__empty");
        }

        var mbTextExtUl = new TagBuilder("ul");

        foreach (var item in errors)
        {
            var li = new TagBuilder("li");
            // Append, unlike AppendHtml, HTML-encodes the message text.
            li.InnerHtml.Append(item);
            mbTextExtUl.InnerHtml.AppendHtml(li);
        }

        mbTextExt.InnerHtml.AppendHtml(mbTextExtUl);

        tag.InnerHtml.AppendHtml(mbIconHelper);
        tag.InnerHtml.AppendHtml(mbTextExt);

        return tag;
    }

    public static IHtmlContent DropDownListFor<TModel, TProperty>(this IHtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> list, string optionLabel, object htmlAttributes, bool readOnly)
    {
        var inputHtmlAttributes = new RouteValueDictionary();

        // Anonymous-object property names get underscores turned into hyphens, so new { data_id =
        // 5 } becomes the attribute data-id="5".
        foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(htmlAttributes))
        {
            inputHtmlAttributes.Add(descriptor.Name.Replace('_', '-'), descriptor.GetValue(htmlAttributes));
        }

        if (readOnly)
        {
            // If htmlAttributes already has a readonly property, Add throws on the duplicate key.
            inputHtmlAttributes.Add("readonly", "readonly");
        }

        return htmlHelper.DropDownListFor<TProperty>(expression, list, optionLabel, inputHtmlAttributes);
    }

    public static IHtmlContent RenderCustomStyles(this IHtmlHelper helper)
    {
        // The generated markup is cached under one fixed key for one minute, so added or removed
        // theme files show up after at most that delay.
        var htmlRes = CacheUtil.GetOrCreateCachedItem("HtmlHelper_RenderCustomStyles", GetCustomStyleLinks, TimeSpan.FromMinutes(1), CacheUtil.SpecialCacheFlags.DisableKeepAlive);
        return new HtmlString(htmlRes);
    }

    private static string GetCustomStyleLinks()
    {
        try
        {
            var customStylesPath = Configuration["CustomThemePath"];
            if (string.IsNullOrEmpty(customStylesPath))
            {
                return string.Empty;
            }

            // A trailing slash is dropped so "themes/custom/" and "themes/custom" map to the same
            // folder and URL.
            customStylesPath = customStylesPath.TrimEnd('/');
            var wwwRootCustomStylesPath = Path.Combine(Environment.WebRootPath, customStylesPath);

            if (!Directory.Exists(wwwRootCustomStylesPath))
            {
                return string.Empty;
            }

            var writer = new StringWriter();
            var relativeCustomStylesPath = StringLib.CombineUrl(UrlHelper.PathBase, customStylesPath);
            var cacheId = CacheParams.CustomTheme.Value;

            foreach (var path in Directory.GetFiles(wwwRootCustomStylesPath, "*.css"))
            {
                var link = new TagBuilder("link");
                // Each .css file in the folder becomes a link whose href is the path base, the
                // theme path and the file name joined by CombineUrl, plus a cacheId query value.
                var url = $"{StringLib.CombineUrl(relativeCustomStylesPath, Path.GetFileName(path))}?cacheId={cacheId}";
                link.Attributes.Add("href", url);
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                link.WriteTo(writer, HtmlEncoder.Default);
            }

            return writer.ToString();
        }
        catch
        {
            // Any failure, including Init not having run, yields no links rather than breaking the
            // page.
            return string.Empty;
        }
    }

    /// <summary>
    /// Always false here.
    /// </summary>
    public static bool IsCustomBuild(this IHtmlHelper helper) => false;

    public static IHtmlContent HiddenForEnumerable<TModel, TModelProperty>(
        this IHtmlHelper<TModel> helper,
        Expression<Func<TModel, IEnumerable<TModelProperty>>> expression,
        params Expression<Func<TModelProperty, object>>[] memberPropsExpressions)
    {
        // GetMemberName returns only the last member, so m => m.Order.Lines gives "Lines".
        var name = expression.GetMemberName();
        var model = helper.ViewData.Model;
        var listItems = expression.Compile()(model);
        // Each member expression must be a direct property access (boxing to object is allowed);
        // otherwise its name is null and the field name ends in an empty segment.
        var memberPropsGetters = memberPropsExpressions.Select(x => new { MemberPropName = x.GetMemberName(), ListItemPropGetter = x.Compile() }).ToList();

        var retHtml = new HtmlContentBuilder();
        int index = 0;

        foreach (var listItem in listItems)
        {
            if (memberPropsGetters.Any())
            {
                foreach (var memberPropsGetter in memberPropsGetters)
                {
                    // Produces names such as "Lines[0].Id", "Lines[1].Id", the indexed form model
                    // binding reads back into a list.
                    retHtml.AppendHtml(helper.Hidden(
                        string.Format("{0}[{1}].{2}", name, index, memberPropsGetter.MemberPropName),
                        memberPropsGetter.ListItemPropGetter(listItem)));
                }
            }
            else
            {
                // With no member expressions, the whole item is written as "Lines[0]", which suits
                // lists of simple values.
                retHtml.AppendHtml(helper.Hidden(string.Format("{0}[{1}]", name, index), listItem));
            }
            index++;
        }

        return retHtml;
    }

    public static IHtmlContent HiddenForEnumerable<TModel, TModelProperty>(
        this IHtmlHelper<TModel> helper,
        Expression<Func<TModel, IEnumerable<TModelProperty>>> expression,
        bool allPublicProps)
    {
        // Without allPublicProps, or when the item type has no public read-write properties, the
        // whole-item form of the other overload is used.
        if (!allPublicProps)
        {
            return helper.HiddenForEnumerable(expression);
        }

        var name = expression.GetMemberName();
        var model = helper.ViewData.Model;
        var listItems = expression.Compile()(model);
        // Only public instance properties with both a public getter and setter are written, since
        // only those can be set again when binding.
        var propertyInfos =
            typeof(TModelProperty)
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.GetSetMethod(false) != null && x.GetGetMethod(false) != null)
                .Select(x => new { MemberPropName = x.Name, ListItemPropGetter = new Func<TModelProperty, object>(p => x.GetValue(p, null)) }).ToList();

        if (propertyInfos.Count == 0)
        {
            return helper.HiddenForEnumerable(expression);
        }

        var retHtml = new HtmlContentBuilder();
        var index = 0;

        foreach (var listItem in listItems)
        {
            foreach (var propertyGetter in propertyInfos)
            {
                retHtml.AppendHtml(helper.Hidden(
                    string.Format("{0}[{1}].{2}", name, index, propertyGetter.MemberPropName),
                    propertyGetter.ListItemPropGetter(listItem)));
            }

            index++;
        }

        return retHtml;
    }

    public static string GetMemberName<TModel, T>(this Expression<Func<TModel, T>> input)
    {
        if (input == null)
        {
            return null;
        }

        MemberExpression memberExp = null;

        if (input.Body.NodeType == ExpressionType.MemberAccess)
        {
            memberExp = input.Body as MemberExpression;
        }
        else if (input.Body.NodeType == ExpressionType.Convert)
        {
            var op = ((UnaryExpression)input.Body).Operand;
            memberExp = op as MemberExpression;
        }

        if (memberExp == null)
        {
            return null;
        }

        return memberExp.Member.Name;
    }

    public static HtmlTextModel PreparePlainTextMessageForAPI(this string message, System.Guid attachmentsUniqueUploadId = default(System.Guid))
    {
        // The text is HTML-encoded first, then passed through the HTML path with no in-text upload
        // id.
        var encodedMessage = StringLib.HtmlEncode2(message, true);
        return PrepareHtmlMessageForAPI(encodedMessage, attachmentsUniqueUploadId, default(System.Guid));
    }

    public static HtmlTextModel PrepareHtmlMessageForAPI(this string message, System.Guid attachmentsUniqueUploadId = default(System.Guid), System.Guid intextUniqueUploadId = default(System.Guid))
    {
        message ??= string.Empty;
        // A div with id origmsg that contains only text and is followed by an hr becomes a single
        // hr marker, e.g. <div id="origmsg">x</div><hr/> becomes <hr id="origmsg">.
        message = Regex.Replace(message, "<div\\s+id=\"origmsg\">[^<]*<\\/div><hr\\s*[\\/]{0,1}>", "<hr id=\"origmsg\">", RegexOptions.IgnoreCase);
        message = tAct.ProcessHtmlAndImages(message, intextUniqueUploadId);

        var s = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
        // Attachments come from the store under both upload ids; Union drops items equal under the
        // element type's default equality.
        var attachments = s.ToApiAttachments(attachmentsUniqueUploadId);
        // "previously" uploaded images should be added into API request
        attachments = attachments.Union(s.ToApiAttachments(intextUniqueUploadId));

        return new HtmlTextModel(message, attachments);
    }

    public static string GetFullHtmlFieldId(this IHtmlHelper htmlHelper, string expression)
    {
        // The template prefix is applied first, so inside an editor template with prefix
        // "Address", "City" becomes "Address.City" and then the id "Address_City".
        string fullHtmlFieldName = htmlHelper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(expression);
        return htmlHelper.GenerateIdFromName(fullHtmlFieldName);
    }

    public static IHtmlContent PartialSectionScripts(this IHtmlHelper htmlHelper, Func<dynamic, HelperResult> template)
    {
        // A fresh GUID per call keeps templates from several partials, or one partial rendered
        // repeatedly, from overwriting each other.
        htmlHelper.ViewContext.HttpContext.Items[_partialViewScriptItemPrefix + Guid.NewGuid().ToString()] = template;
        // Nothing is rendered where the partial calls this; output is deferred to
        // RenderPartialSectionScripts.
        return new HtmlContentBuilder();
    }

    public static IHtmlContent RenderPartialSectionScripts(this IHtmlHelper htmlHelper)
    {
        // The pattern matches the prefix plus a hyphenated 36-character GUID, the format
        // Guid.ToString() produces.
        var partialViewScriptItemPrefixKeys = htmlHelper.ViewContext.HttpContext.Items.Keys.Where(k => Regex.IsMatch(k.ToString(), "^" + _partialViewScriptItemPrefix + "([0-9A-Fa-f]{8}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{12})$"));
        var html = new HtmlContentBuilder();

        foreach (var key in partialViewScriptItemPrefixKeys)
        {
            var template = htmlHelper.ViewContext.HttpContext.Items[key] as Func<dynamic, HelperResult>;

            if (template != null)
            {
                var writer = new StringWriter();
                // Templates are invoked with a null model, so they must not read it; entries stay
                // in Items, so a second call renders them again.
                var helperResult = (template(null));
                helperResult.WriteTo(writer, HtmlEncoder.Default);
                html.AppendHtml(writer.ToString());
            }
        }

        return html;
    }
}
