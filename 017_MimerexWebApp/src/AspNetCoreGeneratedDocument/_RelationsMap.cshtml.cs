/*
 * Renders the relations map tab: the shared _DiagramCore partial for Model.LinkDiagram with
 * fullPage set to false, the require.min.js bundle, and an inline script that starts the
 * linkDiagram plugin on the #cy element. The script hands the plugin the root object's id, its
 * JavaScript-encoded name, its class id and its parent id, the last as null when empty. Each of
 * the three tags goes through the same tag-helper cycle: open a scope, create the helper, set its
 * properties, register them as attributes, run it, fill default content if the helper set none,
 * write the result and close the scope. The tags are written in source order, so the script text
 * follows the partial and bundle output.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail__RelationsMap), @"mvc.1.0.view", @"/Views/AM/Object/Detail/_RelationsMap.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using NLog;
    using NLog.Config;
    using Microsoft.AspNetCore.Html;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Text.Encodings.Web;
    using Microsoft.AspNetCore.Localization;
    using Microsoft.Extensions.Localization;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using AutoMapper;
    using Ganss.Xss;
    using System.ComponentModel.DataAnnotations;
    using Mimerex.WebApp.Models.AM.Object;
    using static Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailModel;
    using Mimerex.Global;
    using Newtonsoft.Json;
    using System.Text.Json;
    using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.Data.SqlClient;
    using NLog.Common;
    using Microsoft.AspNetCore.Http.Features;
    using System.IO.Compression;
    using Microsoft.Identity.Client;
    using Microsoft.Identity.Client.Extensibility;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Newtonsoft.Json.Linq;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Authentication.Negotiate;
    using System.Security.Claims;
    using Microsoft.AspNetCore.Authentication.OpenIdConnect;
    using Microsoft.AspNetCore.DataProtection;
    using Microsoft.Graph;
    using Microsoft.IdentityModel.Tokens;
    using Microsoft.IdentityModel.JsonWebTokens;
    using Microsoft.AspNetCore.Authentication.Cookies;
    using Azure.Storage.Blobs;
    using Azure.Storage.Blobs.Models;
    using static System.Net.Mime.MediaTypeNames;
    using System.IdentityModel.Tokens.Jwt;
    using Azure.Core;
    using Azure.Identity;
    using Microsoft.Kiota.Abstractions.Authentication;
    using Microsoft.Kiota.Abstractions;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Azure;
    using Microsoft.Extensions.FileProviders;
    using Microsoft.AspNetCore.Http.Extensions;
    /// <summary>
    /// Typed to ObjectDetailRelationsTabModel; Model.LinkDiagram feeds the diagram and Model.Info
    /// supplies the class and parent ids.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"1a72fbf2bac08b6f56dab5ee096174f818feff4ed044fd9bf37441f89d4b16b1", @"/Views/AM/Object/Detail/_RelationsMap.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/AM/Object/Detail/_RelationsMap.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_AM_Object_Detail__RelationsMap : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailRelationsTabModel>
    {
        /// <summary>
        /// Holds the context of the tag currently being processed; Begin sets it for a new tag and
        /// End restores the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing store for the scope manager below, created on first use.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Helper instances are replaced for each tag occurrence by CreateTagHelper, so these
        /// fields only hold the one in progress.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private global::BundlerMinifier.TagHelpers.BundleTagHelper __BundlerMinifier_TagHelpers_BundleTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        /// <summary>
        /// The scope manager is built lazily with the page's Start and End writing-scope callbacks,
        /// which lets tag bodies render into their own buffers instead of the page output.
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
        #pragma warning disable 1998
        /// <summary>
        /// Runs the three tag cycles in sequence and awaits each, so a tag's output is written only
        /// after its helper has finished.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Opens a self-closing partial tag; its body delegate returns at once because the tag
            // has no content, and the id string only identifies this tag occurrence.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "1a72fbf2bac08b6f56dab5ee096174f818feff4ed044fd9bf37441f89d4b16b15665", async() => {
                return;
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
#nullable restore
#line (4,1)-(4,72) 3 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
// The partial's name comes from the static attribute holding ~/Views/AM/Object/../LinkDiagram
// path, ~/Views/AM/LinkDiagram/_DiagramCore.cshtml.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line (4,1)-(4,72) 3 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
// The partial receives Model.LinkDiagram as its model, not the whole tab model.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model.LinkDiagram;

#line default
#line hidden
#nullable disable
            // Registering the property values as attributes keeps the context's attribute list
            // matching what the helper was given.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line (4,1)-(4,72) 3 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
// The collection initializer adds fullPage = false to the new dictionary built from ViewData, not
// to this page's ViewData itself.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new ViewDataDictionary(ViewData){{ "fullPage", false }};

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs every helper added to the context; here that is only the PartialTagHelper,
            // which renders the partial view.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper left the content untouched, SetOutputContentAsync runs the tag's body
            // delegate to supply it.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must pair with the Begin above; skipping it would leave the next tag nested
            // inside this one.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n");
            // Second cycle: a self-closing bundle tag whose BundleName comes from a static
            // attribute.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("bundle", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "1a72fbf2bac08b6f56dab5ee096174f818feff4ed044fd9bf37441f89d4b16b18202", async() => {
                return;
            }
            );
            __BundlerMinifier_TagHelpers_BundleTagHelper = CreateTagHelper<global::BundlerMinifier.TagHelpers.BundleTagHelper>();
            __tagHelperExecutionContext.Add(__BundlerMinifier_TagHelpers_BundleTagHelper);
#nullable restore
#line (7,1)-(7,70) 3 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
// BundleName is wwwroot/bundles/require.min.js, read from the shared static attribute.
__BundlerMinifier_TagHelpers_BundleTagHelper.BundleName = (string)__tagHelperAttribute_1.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
            // Opens a script tag with both start and end tags; the delegate below writes its
            // inline body, and it runs when the content is requested after the helper has run.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1a72fbf2bac08b6f56dab5ee096174f818feff4ed044fd9bf37441f89d4b16b19307", async() => {
                WriteLiteral("\r\n    var options = {\r\n        rootObjectId: \'");
#nullable restore
#line 13 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
                  // ObjectId is quoted, so rootObjectId reaches the plugin as a string.
                  Write(Model.LinkDiagram.ObjectId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\',\r\n        rootObjectName: \'");
#nullable restore
#line 14 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
                    Write(Html.Raw(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Model.LinkDiagram.ObjectName ?? string.Empty)));

#line default
#line hidden
#nullable disable
                WriteLiteral("\',\r\n        rootObjectClassId: \'");
#nullable restore
#line 15 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
                       // The class id is also written quoted, so rootObjectClassId is a string
                       // even for a numeric id.
                       Write(Model.Info.ClassId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\',\r\n        rootParentId: \'");
#nullable restore
#line 16 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
                  // An empty ParentObjectId yields '' == '' ? null : '' and so a null
                  // rootParentId; a value of 'abc' yields 'abc'.
                  Write(Model.Info.ParentObjectId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\' == \'\' ? null : \'");
#nullable restore
#line 16 "/Views/AM/Object/Detail/_RelationsMap.cshtml"
                                                           Write(Model.Info.ParentObjectId);

#line default
#line hidden
#nullable disable
                // The plugin is called on #cy with a null first argument, these options and false
                // as the third argument.
                WriteLiteral(@"'
    }

    $('#cy').linkDiagram(null, options, false);
");
            }
            );
            // ScriptTagHelper receives only the type attribute text/javascript from the shared
            // static attribute.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Trailing line breaks after the script close the tab output.
            WriteLiteral("\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled by the Razor activator before ExecuteAsync; Html provides Raw for the encoded
        /// object name.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailRelationsTabModel> Html { get; private set; } = default!;
        /// <summary>
        /// One runner per page instance executes the helpers of each tag context in turn.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// These attributes are static and read-only, so every render of this view shares the same
        /// partial path, bundle name and script type.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/AM/LinkDiagram/_DiagramCore.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "wwwroot/bundles/require.min.js", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
