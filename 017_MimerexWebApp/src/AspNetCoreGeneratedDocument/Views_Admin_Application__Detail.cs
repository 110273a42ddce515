/*
 * Renders the detail pane for one application from an AppDetailViewModel. The pane has a header
 * with the name and status badges, then the name and description, a scripts list and the advanced
 * settings. ExecuteAsync writes the HTML strictly top to bottom, so markup order on the page is
 * the order of the Write calls. Certification gates editing: when IsCertified is true, the name
 * edit link and the whole scripts section are left out, while settings still render with their
 * edit links. The description passes through a partial view run by a tag helper, whose execution
 * context comes from the page's lazily built scope manager.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_Application__Detail), @"mvc.1.0.view", @"/Views/Admin/Application/_Detail.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Resources = Mimerex.WebApp.Resources;

    #nullable restore
    #line 2 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
    using Mimerex.API.Common.Model;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 5 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
    using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 9 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
    using Mimerex.WebApp.ViewModels.Admin.Applications;

#line default
#line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"37ceac10249f24399e6b95758f7980fee8b6e8ebb0c5b71098facfb272e749d4", @"/Views/Admin/Application/_Detail.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Application/_Detail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Application__Detail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.Applications.AppDetailViewModel>
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Holds the context of the tag helper now running. The scope manager's Begin sets it
        /// before the partial runs and End replaces it afterwards, so it is only meaningful between
        /// those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        /// <summary>
        /// One runner is created per page instance and is reused for the tag helper run in
        /// ExecuteAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first access, so a pane whose description is null never creates it. The manager
        /// gets the page's StartTagHelperWritingScope and EndTagHelperWritingScope so a tag
        /// helper's child content can be captured into a buffer instead of going straight to the
        /// response.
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
        /// CreateTagHelper assigns a fresh instance each time the description block runs; the field
        /// only carries it between the property assignments and the run.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Static and shared by all instances because the value never changes. It names the partial
        /// view "_CollapseExpand" and is both assigned to the helper's Name and recorded on the
        /// execution context as an HTML attribute.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"_CollapseExpand", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        /// <summary>
        /// Model, Model.AdvancedSettings and, unless the application is certified, Model.Scripts
        /// must be non-null, as each is dereferenced without a check; Model.Id is read before any
        /// HTML is written.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 33 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
 
    // Each URL is computed once and written twice, into href and into the onclick script, so the
    // two cannot drift apart. Both take the application id as "id".
    var urlEdit = Url.DefaultAction("Edit", "Application", new { id = Model.Id });
    var urlEditScripts = Url.DefaultAction("Index", "Scripts", new { id = Model.Id });

#line default
#line hidden
#nullable disable
            // The application name goes in the large title line, and the small list beneath it
            // gets at most one status badge plus an optional certified badge.
            WriteLiteral(@"
<div class=""detail-header"">
    <div class=""detail-header-info-no-icon"">
        <div class=""detail-header-info-large detail-header-info-two-line mimerex-text-title-detail"">");
#nullable restore
#line 40 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                            // Write HTML-encodes the name before it reaches the
                                                                                            // response.
                                                                                            Write(Model.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-header-info-small-list\">\r\n");
#nullable restore
#line 42 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
             // Status badges form a priority chain, so only the first matching state shows:
             // disabled beats not compilable, which beats warnings. Example: IsEnabled false,
             // IsCompilable false and Warning true writes only the prohibited badge with the
             // ApplicationIsDisabled text.
             if (!Model.IsEnabled)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"detail-header-info-small\"><div");
            // The class value is assembled from the 4 pieces that follow before EndWriteAttribute
            // closes the quote. An empty prefix glues "icon-ic_fluent_" and
            // "prohibited_20_regular" into one class name, while the " " prefixes add the red and
            // generic icon classes as separate names.
            BeginWriteAttribute("class", " class=\"", 782, "\"", 879, 4);
            WriteAttributeValue("", 790, "icon-ic_fluent_", 790, 15, true);
            WriteAttributeValue("", 805, "prohibited_20_regular", 805, 22, false);
            WriteAttributeValue(" ", 827, "detail-header-info-red-icon", 828, 28, true);
            WriteAttributeValue(" ", 855, "detail-header-info-icon", 856, 24, true);
            EndWriteAttribute();
            WriteLiteral("></div>");
#nullable restore
#line 44 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                                                                             // The localized message sits beside the icon inside
                                                                                                                                             // the same badge div, so the badge reads as icon
                                                                                                                                             // then text.
                                                                                                                                             Write(Resources.Localization.ApplicationIsDisabled);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 45 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
            }
            else if (!Model.IsCompilable)
            {

#line default
#line hidden
#nullable disable
            // Uses the same four-piece class as the disabled badge, with the
            // dismiss_circle_20_filled icon. Reached only when the application is enabled but
            // IsCompilable is false.
            WriteLiteral("                <div class=\"detail-header-info-small\"><div");
            BeginWriteAttribute("class", " class=\"", 1061, "\"", 1156, 4);
            WriteAttributeValue("", 1069, "icon-ic_fluent_", 1069, 15, true);
            WriteAttributeValue("", 1084, "dismiss_circle_20_filled", 1084, 20, false);
            WriteAttributeValue(" ", 1104, "detail-header-info-red-icon", 1105, 28, true);
            WriteAttributeValue(" ", 1132, "detail-header-info-icon", 1133, 24, true);
            EndWriteAttribute();
            WriteLiteral("></div>");
#nullable restore
#line 47 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                                                                                                                                     Write(Resources.Localization.SomeScriptsCantBeCompiled);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 48 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
            }
            else if (Model.Warning)
            {

#line default
#line hidden
#nullable disable
            // Reached only when the application is enabled and compilable. It uses the dark yellow
            // icon class instead of red, which sets warnings apart from the two blocking states.
            WriteLiteral("                <div class=\"detail-header-info-small\"><div");
            BeginWriteAttribute("class", " class=\"", 1336, "\"", 1438, 4);
            WriteAttributeValue("", 1344, "icon-ic_fluent_", 1344, 15, true);
            WriteAttributeValue("", 1359, "warning_20_filled", 1359, 20, false);
            WriteAttributeValue(" ", 1379, "detail-header-info-darkYellow-icon", 1380, 35, true);
            WriteAttributeValue(" ", 1414, "detail-header-info-icon", 1415, 24, true);
            EndWriteAttribute();
            WriteLiteral("></div>");
#nullable restore
#line 50 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                                                                                                                                  Write(Resources.Localization.ApplicationHasWarnings);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 51 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
             // Checked independently of the chain above, so a certified application can show its
             // certified badge alongside, for example, a warning badge.
             if (Model.IsCertified)
            {

#line default
#line hidden
#nullable disable
            // The class here is written as one literal piece, since no part of it varies.
            WriteLiteral("                <div class=\"detail-header-info-small\"><div class=\"icon-ic_fluent_shield_task_20_regular fabric-icon__green detail-header-info-icon\"></div>");
#nullable restore
#line 54 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                                                                                                               Write(Resources.Localization.Certified);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 55 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the header and opens the body and its first section, which holds the name and
            // description.
            WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n<div class=\"detail-body\">\r\n    <div class=\"detail-section\">\r\n");
#nullable restore
#line 60 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
         // Certified applications get no edit link for name and description; the section itself
         // still renders read-only.
         if (!Model.IsCertified)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"detail-section-edit\">\r\n                <a tabindex=\"1\"");
            // The href carries the same edit URL as the onclick below, so the link still leads to
            // the edit page if the script does not cancel navigation.
            BeginWriteAttribute("href", " href=\"", 1977, "\"", 1999, 1);
#nullable restore
#line 62 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 1984, urlEdit, 1984, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Five pieces build "return openPopup(event, '" + urlEdit + "');". Because of the
            // return, the browser follows href unless openPopup returns false.
            BeginWriteAttribute("onclick", " onclick=\"", 2000, "\"", 2053, 5);
            WriteAttributeValue("", 2010, "return", 2010, 6, true);
            WriteAttributeValue(" ", 2016, "openPopup(event,", 2017, 17, true);
            WriteAttributeValue(" ", 2033, "\'", 2034, 2, true);
#nullable restore
#line 62 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 2035, urlEdit, 2035, 15, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2050, "\');", 2050, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            // The icon div gets three class pieces: the edit icon class and, joined without a
            // space, "icon-ic_fluent_" and "edit_20_regular".
            BeginWriteAttribute("class", " class=\"", 2081, "\"", 2149, 3);
            WriteAttributeValue("", 2089, "detail-section-edit__icon", 2089, 25, true);
            WriteAttributeValue(" ", 2114, "icon-ic_fluent_", 2115, 16, true);
            WriteAttributeValue("", 2130, "edit_20_regular", 2130, 19, false);
            EndWriteAttribute();
            // The localized Edit text goes in the title attribute as a tooltip, since the link
            // holds only an icon.
            BeginWriteAttribute("title", " title=\"", 2150, "\"", 2176, 1);
#nullable restore
#line 64 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 2158, Resources.Localization.Edit, 2158, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Closes the icon, the link and the edit wrapper before the name label follows.
            WriteLiteral("></div>\r\n                </a>\r\n            </div>\r\n");
#nullable restore
#line 67 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The name label and value are written whether or not the application is certified.
            WriteLiteral("        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 68 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                           Write(Resources.Localization.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        <div class=\"detail-section-body\">");
#nullable restore
#line 69 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                    // The name appears twice on the pane: in the header and in
                                    // this section.
                                    Write(Model.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <br /></div>\r\n        <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 70 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                  Write(Resources.Localization.Description);

#line default
#line hidden
#nullable disable
            // The outer ServiceDescription div is always written and carries the toggle handler,
            // even when there is no description to toggle.
            WriteLiteral(@"</div>
        <div class=""detail-section-body"">
            <div id=""ServiceDescription"" onclick=""serviceDescriptionToggle();"">
");
#nullable restore
#line 72 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                 // A null description leaves the ServiceDescription div empty. An empty string is
                 // not null, so it still renders the partial and both copies.
                 if (Model.Description != null)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            // Begin pushes a new execution context for a self-closing partial element with empty
            // child content; it must be paired with the End call further down.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "37ceac10249f24399e6b95758f7980fee8b6e8ebb0c5b71098facfb272e749d414670", async() => {
            }
            );
            // The new PartialTagHelper is registered with the context so the runner will execute
            // it.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
#nullable restore
#line 74 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
// Name comes from the shared static attribute, so the partial rendered is _CollapseExpand.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line 74 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
// The partial gets its own ViewDataDictionary built from the page's ViewData, plus "class" set to
// "pull-right" and "style" set to "absolute". These two entries reach the partial without being
// added to the page's own ViewData.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new ViewDataDictionary(ViewData) { { "class", "pull-right" }, { "style", "absolute" } };

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 74 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
// The model passed to the partial is the selector string "#ServiceDescExpanded", which matches the
// id of the collapsible div written after it.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = "#ServiceDescExpanded";

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs the helper, which fills Output. The IsContentModified check then renders the
            // empty child content only if the helper left the content untouched.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The helper's finished output is written at this point in the stream, ahead of the
            // collapsed text.
            Write(__tagHelperExecutionContext.Output);
            // End pops the scope and returns the previous context, here none, which keeps Begin
            // and End balanced.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The description is written twice: once in the visible collapsed block and once
            // inside ServiceDescExpanded. That div starts with the "collapse" class and names
            // ServiceDescription as its data-parent.
            WriteLiteral("\r\n                    <div class=\"in\">\r\n                        <div id=\"ServiceDescriptionCollapsed\">");
#nullable restore
#line 77 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                        Write(Model.Description);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</div>
                    </div>
                    <div id=""ServiceDescExpanded"" class=""collapse"" data-parent=""#ServiceDescription"" toggleanotherdiv>
                        <div id=""ServiceDescriptionExpanded"">");
#nullable restore
#line 80 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                        Write(Model.Description);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    </div>\r\n");
#nullable restore
#line 82 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                }

#line default
#line hidden
#nullable disable
            // Closes the description section; the clear:both div ends floats from the description
            // area before the next section.
            WriteLiteral("            </div>\r\n            <div style=\"clear: both\"></div>\r\n        </div>\r\n    </div>\r\n");
#nullable restore
#line 87 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
    // The scripts section, with its edit link to the scripts index, is omitted entirely for
    // certified applications.
    if (!Model.IsCertified)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"detail-section detail-section-border\">\r\n            <div class=\"detail-section-edit\">\r\n                <a tabindex=\"1\"");
            BeginWriteAttribute("href", " href=\"", 3556, "\"", 3578, 1);
#nullable restore
#line 89 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
// urlEditScripts is written into href and, below, into the openPopup call, following the same
// pattern as the name edit link.
WriteAttributeValue("", 3563, urlEditScripts, 3563, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("onclick", " onclick=\"", 3579, "\"", 3632, 5);
            WriteAttributeValue("", 3589, "return", 3589, 6, true);
            WriteAttributeValue(" ", 3595, "openPopup(event,", 3596, 17, true);
            WriteAttributeValue(" ", 3612, "\'", 3613, 2, true);
#nullable restore
#line 89 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 3614, urlEditScripts, 3614, 15, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3629, "\');", 3629, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div");
            BeginWriteAttribute("class", " class=\"", 3660, "\"", 3728, 3);
            WriteAttributeValue("", 3668, "detail-section-edit__icon", 3668, 25, true);
            WriteAttributeValue(" ", 3693, "icon-ic_fluent_", 3694, 16, true);
            WriteAttributeValue("", 3709, "edit_20_regular", 3709, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 3729, "\"", 3755, 1);
#nullable restore
#line 91 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 3737, Resources.Localization.Edit, 3737, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The Scripts label follows the edit link inside the same section, mirroring the
            // layout of the name section.
            WriteLiteral("></div>\r\n                </a>\r\n            </div>\r\n            <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 94 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                               Write(Resources.Localization.Scripts);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"detail-section-body\">\r\n");
#nullable restore
#line 96 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                 // Each script becomes one member row, and Write HTML-encodes its string form. An
                 // empty list leaves the body empty, but the label and edit link still show.
                 foreach (var script in Model.Scripts)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"member\">\r\n                        <div class=\"member-name\">");
#nullable restore
#line 98 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                            Write(script);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                    </div>\r\n");
#nullable restore
#line 100 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n");
#nullable restore
#line 103 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 103 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
     
        // The settings section appears only when at least one advanced setting exists, and it does
        // not depend on certification.
        if (Model.AdvancedSettings.Any())
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"detail-section detail-section-border\">\r\n            <div class=\"detail-section-name mimerex-text-label-detail\">");
#nullable restore
#line 106 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                               Write(Resources.Localization.Settings);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"detail-section-body detail-section-body-settings\">\r\n");
#nullable restore
#line 108 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                 foreach (var advancedSetting in Model.AdvancedSettings)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"detail-section-body-settings-item\">\r\n\t\t\t\t\t\t<div class=\"detail-section-body-settings-item-name\"");
            // The name and the value each appear twice per setting, once as a title tooltip and
            // once as visible text.
            BeginWriteAttribute("title", " title=\"", 4730, "\"", 4759, 1);
#nullable restore
#line 111 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 4738, advancedSetting.Name, 4738, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 111 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                   Write(advancedSetting.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                        <div class=\"detail-section-body-settings-item-value\"");
            BeginWriteAttribute("title", " title=\"", 4866, "\"", 4901, 1);
#nullable restore
#line 112 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
// GetValue() is called twice per setting, once for the tooltip and once for the text.
WriteAttributeValue("", 4874, advancedSetting.GetValue(), 4874, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 112 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                                                                                               Write(advancedSetting.GetValue());

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n                        <div class=\"detail-section-body-settings-item-edit\">\r\n                            <a tabindex=\"1\"");
            // Ten pieces build "return ShowModalWindow(CreateUrl(AppBase +
            // 'Settings/EditAdvanced/'), { propertyName: '" + Name + "' });". Example: a setting
            // named Timeout yields propertyName: 'Timeout'. This link has no href, so the script
            // call is its only action.
            BeginWriteAttribute("onclick", " onclick=\"", 5059, "\"", 5184, 10);
            WriteAttributeValue("", 5069, "return", 5069, 6, true);
            WriteAttributeValue(" ", 5075, "ShowModalWindow(CreateUrl(AppBase", 5076, 34, true);
            WriteAttributeValue(" ", 5109, "+", 5110, 2, true);
            WriteAttributeValue(" ", 5111, "\'Settings/EditAdvanced/\'),", 5112, 27, true);
            WriteAttributeValue(" ", 5138, "{", 5139, 2, true);
            WriteAttributeValue(" ", 5140, "propertyName:", 5141, 14, true);
            WriteAttributeValue(" ", 5154, "\'", 5155, 2, true);
#nullable restore
#line 118 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
// The setting name is placed inside single quotes in the script, closed by the quote piece right
// after it.
WriteAttributeValue("", 5156, advancedSetting.Name, 5156, 23, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5179, "\'", 5179, 1, true);
            WriteAttributeValue(" ", 5180, "});", 5181, 4, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <div");
            BeginWriteAttribute("class", " class=\"", 5224, "\"", 5292, 3);
            WriteAttributeValue("", 5232, "detail-section-edit__icon", 5232, 25, true);
            WriteAttributeValue(" ", 5257, "icon-ic_fluent_", 5258, 16, true);
            WriteAttributeValue("", 5273, "edit_20_regular", 5273, 19, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5293, "\"", 5319, 1);
#nullable restore
#line 121 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
WriteAttributeValue("", 5301, Resources.Localization.Edit, 5301, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                            </a>\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line 125 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n");
#nullable restore
#line 128 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\Application\_Detail.cshtml"
        }
    

#line default
#line hidden
#nullable disable
            // Closes the detail-body div opened after the header.
            WriteLiteral("</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework's page activator sets these properties before ExecuteAsync runs, and the
        /// null! initializers only satisfy nullable checks. Url supplies the two edit URLs computed
        /// at the top of the pane.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.Applications.AppDetailViewModel> Html { get; private set; } = null!;
    }
}
#pragma warning restore 1591
