/*
 * Renders the header block of an object detail view from an ObjectDetailHeaderModel: a breadcrumb
 * of navigation nodes, the object's icon with an optional health badge, its name and class, an
 * optional asset label preview, and an error message bar. ExecuteAsync writes everything in one
 * pass from top to bottom. It first picks at most one alert text by priority, then writes HTML
 * literals interleaved with encoded model values. The mimerex-text tag helper is run up to three
 * times in sequence through one shared execution context, scope manager and runner. A closing
 * script hooks tab-mode changes once jQuery exists and defines the function that opens the asset
 * label preview.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail__Header), @"mvc.1.0.view", @"/Views/AM/Object/Detail/_Header.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Dynamic;
    using System.Linq.Expressions;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Resources;
    using BundlerMinifier.TagHelpers;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ApiExplorer;
    using Microsoft.AspNetCore.Mvc.Diagnostics;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.Routing;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.Primitives;

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"289da45e8604560a918e82df7ce84412f1aa4b2127940bbaf8d45be144662e41", @"/Views/AM/Object/Detail/_Header.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Object/Detail/_Header.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_AM_Object_Detail__Header : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailHeaderModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Context of the tag helper element being rendered right now; each Begin replaces it and
        /// the matching End hands back the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Backing field for the lazily built scope manager; stays null until the first tag helper
        /// element is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first use with the page's StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, so a tag helper's child content is written into a buffer
        /// instead of straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// One slot reused by every mimerex-text element; each element puts a fresh Text instance
        /// from CreateTagHelper here before configuring it.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning restore 1998
        #pragma warning disable 1998
        /// <summary>
        /// Model and Model.Navigation are dereferenced without null checks, so both must be set
        /// before the view runs.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 12 "/Views/AM/Object/Detail/_Header.cshtml"
  
    // Picks at most one message in fixed priority: duplicate import, then required property, then
    // required relation field. For example, with RequiredPropertyAlert and
    // RequiredRelationFieldAlert both true, only the required property warning is shown. With no
    // flag set the text stays empty, and the message bar at the end is not written at all.
    var alertText = string.Empty;

    if (Model.ImportDuplicateAlert)
    {
        alertText = Localization.ImportDuplicateAlertWarning;
    }
    else if (Model.RequiredPropertyAlert)
    {
        alertText = Localization.RequiredPropertyAlertWarning;
    }
    else if (Model.RequiredRelationFieldAlert)
    {
        // Chosen here whatever the user's rights are; the condition in front of the message bar
        // decides whether this text is actually shown.
        alertText = Localization.RequiredRelationFieldWarning;
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"object__detail__header\">\r\n    <div class=\"object__detail__header-info-breadcrumb\">\r\n");
#nullable restore
#line 33 "/Views/AM/Object/Detail/_Header.cshtml"
        // Every entry is followed by a chevron divider, including the last one and entries shown
        // as plain text.
        foreach (var item in Model.Navigation)
        {
            // An entry the user may read becomes a link to the Object Index action for its node,
            // with data-node-id holding the same id. An entry without the read right shows only
            // its name, with no link.
            if (item.RightToRead)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <a tabindex=\"1\" data-node-id=\"");
#nullable restore
#line 34 "/Views/AM/Object/Detail/_Header.cshtml"
                Write(item.NodeId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\"");
                // The href value comes from Url.DefaultAction with the node id as route value; a
                // non-literal attribute value is HTML-encoded before it is written.
                BeginWriteAttribute("href", " href=\"", 956, "\"", 1024, 1);
#nullable restore
#line 34 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 963, Url.DefaultAction("Index", "Object", new { id = item.NodeId }), 963, 61, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 34 "/Views/AM/Object/Detail/_Header.cshtml"
                Write(item.NodeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("</a>\r\n");
#nullable restore
#line 35 "/Views/AM/Object/Detail/_Header.cshtml"
            }
            else
            {
           // Plain text for an entry without the read right; Write still HTML-encodes the name.
           Write(item.NodeName);
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"object__detail__header-info-breadcrumb__divider icon-ic_fluent_chevron_right_20_regular\"></div>\r\n");
#nullable restore
#line 40 "/Views/AM/Object/Detail/_Header.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n    <div class=\"object__detail__header__main\">\r\n        <div class=\"object__detail__header-icon__wrapper\">\r\n            ");
#nullable restore
#line 44 "/Views/AM/Object/Detail/_Header.cshtml"
       // Hidden input bound to ObjectId, which puts the object's id into the page markup.
       Write(Html.HiddenFor(m => m.ObjectId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n            <img class=\"object__detail__header-icon\"");
            BeginWriteAttribute("src", " src=\"", 1511, "\"", 1621, 1);
#nullable restore
#line 46 "/Views/AM/Object/Detail/_Header.cshtml"
// The icon URL carries CacheParams.ObjectIcons.Value as an extra route value, so a new value gives
// a new URL for the same IconId.
WriteAttributeValue("", 1517, Url.DefaultAction("Icon", "Object", new { objectIconId = Model.IconId, cacheParam = CacheParams.ObjectIcons.Value }), 1517, 104, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1622, "\"", 1648, 1);
#nullable restore
#line 46 "/Views/AM/Object/Detail/_Header.cshtml"
// The class name becomes the icon's tooltip.
WriteAttributeValue("", 1630, Model.ObjectClass, 1630, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line 47 "/Views/AM/Object/Detail/_Header.cshtml"
            // The badge appears only when Health is set; IconClass and Tooltip are then read
            // without further checks.
            if (Model.Health != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"health__wrapper\">\r\n                    <div class=\"health__background\"></div>\r\n                    <div");
            // The class value is joined from three parts: the literal prefix, the model's
            // IconClass and a space-prefixed "health__icon". For example, IconClass "heart_20"
            // gives "icon-ic_fluent_heart_20 health__icon".
            BeginWriteAttribute("class", " class=\"", 1840, "\"", 1899, 3);
            WriteAttributeValue("", 1848, "icon-ic_fluent_", 1848, 15, true);
#nullable restore
#line 50 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 1863, Model.Health.IconClass, 1863, 23, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 1886, "health__icon", 1887, 13, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1900, "\"", 1929, 1);
#nullable restore
#line 50 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 1908, Model.Health.Tooltip, 1908, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                </div>\r\n");
#nullable restore
#line 52 "/Views/AM/Object/Detail/_Header.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n        <div class=\"object__detail__header-info\">\r\n            ");
            // First mimerex-text element. The lambda holding Model.Name is not run here; it runs
            // only if the Text helper or the content step below asks for child content. The id
            // argument sets this element apart from the other mimerex-text uses.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "289da45e8604560a918e82df7ce84412f1aa4b2127940bbaf8d45be144662e4111181", async() => {
#nullable restore
#line 56 "/Views/AM/Object/Detail/_Header.cshtml"
           Write(Model.Name);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // Intent is set on the helper and also added as an attribute so the element keeps it
            // in its output; the class attribute comes from the static __tagHelperAttribute_0.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the Text helper did not set content of its own, the child lambda runs here and
            // its output, the name, becomes the element's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must pair with Begin: it restores the enclosing context, and without it the next
            // element would be nested inside this one.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 60 "/Views/AM/Object/Detail/_Header.cshtml"
             // A positive DefaultTemplateId makes the class name a link to that template, opened
             // in a new tab. Zero or a negative id shows the same text without a link. Both
             // branches use __tagHelperAttribute_1 and set no intent.
             if (Model.DefaultTemplateId > 0)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"object__detail__header-info-class\"");
            BeginWriteAttribute("href", " href=\"", 2279, "\"", 2370, 1);
#nullable restore
#line 62 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 2286, Url.DefaultAction("Index", "ObjectTemplates", new { id = Model.DefaultTemplateId}), 2286, 84, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">\r\n                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "289da45e8604560a918e82df7ce84412f1aa4b2127940bbaf8d45be144662e4113745", async() => {
#nullable restore
#line 63 "/Views/AM/Object/Detail/_Header.cshtml"
               Write(Model.ObjectClass);

#line default
#line hidden
#nullable disable
            }
            );
            // A new Text instance is created for this element; the one used for the name is not
            // reused.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                </a>\r\n");
#nullable restore
#line 65 "/Views/AM/Object/Detail/_Header.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "289da45e8604560a918e82df7ce84412f1aa4b2127940bbaf8d45be144662e4115294", async() => {
#nullable restore
#line 67 "/Views/AM/Object/Detail/_Header.cshtml"
               Write(Model.ObjectClass);

#line default
#line hidden
#nullable disable
            }
            );
            // Same setup as the linked branch, so the class name looks the same with or without a
            // link.
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 68 "/Views/AM/Object/Detail/_Header.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n\r\n");
#nullable restore
#line 70 "/Views/AM/Object/Detail/_Header.cshtml"
            // Shown only when AssetLabelHtml is neither null nor empty.
            if (!string.IsNullOrEmpty(Model.AssetLabelHtml))
            {

#line default
#line hidden
#nullable disable
            // The click handler calls showAssetLabelPreview, which is defined in the script at the
            // end of the page.
            WriteLiteral("            <div class=\"object__detail__header__space\"></div>\r\n            <div class=\"object__detail__header-assetlabel\">\r\n                <div onclick=\"showAssetLabelPreview()\">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 2972, "\"", 3016, 2);
            WriteAttributeValue("", 2980, "icon-ic_fluent_", 2980, 15, true);
#nullable restore
#line 73 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 2995, "qr_code_20_regular", 2995, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 3017, "\"", 3062, 1);
#nullable restore
#line 73 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 3025, Localization.ShowGeneratedAssetLabel, 3025, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                    <div class=\"assetlabelhtml\" hidden>\r\n                        ");
#nullable restore
#line 74 "/Views/AM/Object/Detail/_Header.cshtml"
                   // Html.Raw writes AssetLabelHtml without encoding, so whatever markup it holds
                   // reaches the page as is, inside a hidden div.
                   Write(Html.Raw(Model.AssetLabelHtml));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 78 "/Views/AM/Object/Detail/_Header.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n\r\n");
#nullable restore
#line 80 "/Views/AM/Object/Detail/_Header.cshtml"
        // The bar appears for a duplicate import or a missing required property. A relation field
        // alert counts only if the user also has relation view rights. For example, only
        // RequiredRelationFieldAlert set and no rights means no bar, although alertText was
        // filled.
        if (Model.ImportDuplicateAlert || Model.RequiredPropertyAlert ||
            (Model.RequiredRelationFieldAlert && Model.UserHasRelationViewRights))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <fluent-message-bar intent=\"error\">\r\n            <div slot=\"icon\" class=\"fluent-message-bar__icon--error\">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 3568, "\"", 3611, 2);
            WriteAttributeValue("", 3576, "icon-ic_fluent_", 3576, 15, true);
#nullable restore
#line 84 "/Views/AM/Object/Detail/_Header.cshtml"
WriteAttributeValue("", 3591, "warning_20_filled", 3591, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </div>\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "289da45e8604560a918e82df7ce84412f1aa4b2127940bbaf8d45be144662e4119807", async() => {
#nullable restore
#line 86 "/Views/AM/Object/Detail/_Header.cshtml"
           // Writes the text chosen at the start; the condition above makes sure it is not empty
           // here.
           Write(alertText);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // This element uses intent normal and no class attribute, unlike the name element.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.normal;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </fluent-message-bar>\r\n");
#nullable restore
#line 88 "/Views/AM/Object/Detail/_Header.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The script checks every 10 ms until $ is defined, then binds a tabmode-changed
            // handler on .detail that hides the relations map button icon while the mode is
            // 'Relations', and stops checking. showAssetLabelPreview opens a modal window on the
            // Print/AssetLabelPreview URL built from AppBase.
            WriteLiteral(@"</div>


<script language=""javascript"">
    var waitForJQuery = setInterval(function () {
        if (""undefined"" !== typeof $) {
            $('.detail').on('tabmode-changed', function (e, tabmode) {
                $('.relations-map-open-button').toggleClass('hide-icon', tabmode == 'Relations');
            });
            clearInterval(waitForJQuery);
        }
    }, 10);

    function showAssetLabelPreview() {
        ShowModalWindow(CreateUrl(AppBase + 'Print/AssetLabelPreview'));
    }
</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The RazorInject properties are filled in before ExecuteAsync runs; Url builds every link
        /// here and Html writes the hidden field and the raw asset label.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailHeaderModel> Html { get; private set; }
        /// <summary>
        /// One runner serves all three mimerex-text elements of a render.
        /// </summary>
        global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Static attribute shared by all renders; it gives the name element its class.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "object__detail__header-info-name", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Shared by both class-name variants, linked or not.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "item-detail__detail_info__text", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
