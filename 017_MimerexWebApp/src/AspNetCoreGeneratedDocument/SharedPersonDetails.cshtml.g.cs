#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_SharedPersonDetails), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Routing;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Abstractions;
    using global::Microsoft.AspNetCore.Mvc.Diagnostics;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Mimerex.WebApp;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
#nullable restore
#line (1,2)-(1,34) "Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"5740198a4ccd26378571f1dfa32b7ec4825068a308343a37b00004c8c6c6e4c7", @"/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_EditorTemplates_SharedPersonDetails : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SharedPersonModel>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_CollapseExpand", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (3,2)-(5,3) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
if (Model.expanded)
{

#line default
#line hidden
#nullable disable
                WriteLiteral("    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "5740198a4ccd26378571f1dfa32b7ec4825068a308343a37b00004c8c6c6e4c74794", async() => {
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line (5,63)-(5,236) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) { { "expanded", true }, { "state", "expanded" }, { "type", "text" }, { "expandText", Localization.ShowSharedPersonDetails }, { "collapseText", Localization.HideSharedPersonDetails }, { "id", "showHideSharedPersonDetails" } };

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line (5,28)-(5,35) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = "#domain";

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    <div id=\"domain\" class=\"collapse in\">                    \r\n        <div>\r\n            ");
#nullable restore
#line (6,13)-(6,91) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.name, Localization.Person, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral(" *\r\n            ");
#nullable restore
#line (7,13)-(7,112) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.name, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            ");
#nullable restore
#line (8,13)-(8,65) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.ValidationMessageFor(m => m.name));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n        </div>   \r\n            ");
#nullable restore
#line (9,13)-(9,92) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.email, Localization.Email, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (10,13)-(10,113) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.email, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (12,13)-(12,93) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.phone, Localization.WorkPhone, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (13,13)-(13,113) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.phone, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (15,13)-(15,94) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.mobile, Localization.Mobile, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (16,13)-(16,114) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.mobile, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (18,13)-(18,99) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.company, Localization.Organization, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            ");
#nullable restore
#line (19,13)-(19,115) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.company, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (21,13)-(21,100) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.department, Localization.Department, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (22,13)-(22,117) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.department, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (24,13)-(24,91) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.office, Localization.Office, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (25,13)-(25,111) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.office, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (27,13)-(27,100) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.workPosition, Localization.WorkPosition, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (28,13)-(28,117) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.workPosition, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (30,13)-(30,108) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.additionalContacts, Localization.AdditionalContacts, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (31,13)-(31,122) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.additionalContacts, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("                    \r\n    </div>\r\n");
#nullable restore
#line (33,1)-(103,1) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
} else {

#line default
#line hidden
#nullable disable
                WriteLiteral("    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "5740198a4ccd26378571f1dfa32b7ec4825068a308343a37b00004c8c6c6e4c715043", async() => {
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line (35,63)-(35,237) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) { { "expanded", false }, { "state", "collapsed" }, { "type", "text" }, { "expandText", Localization.ShowSharedPersonDetails }, { "collapseText", Localization.HideSharedPersonDetails }, { "id", "showHideSharedPersonDetails" } };

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line (35,29)-(35,36) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = "#domain";

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    <div id=\"domain\" class=\"collapse\">                    \r\n        <div>\r\n            ");
#nullable restore
#line (36,13)-(36,91) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.name, Localization.Person, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral(" *\r\n            ");
#nullable restore
#line (37,13)-(37,112) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.name, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            ");
#nullable restore
#line (38,13)-(38,65) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.ValidationMessageFor(m => m.name));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n        </div>\r\n            ");
#nullable restore
#line (40,13)-(40,92) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.email, Localization.Email, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (41,13)-(41,113) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.email, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (43,13)-(43,93) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.phone, Localization.WorkPhone, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (44,13)-(44,113) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.phone, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (46,13)-(46,94) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.mobile, Localization.Mobile, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (47,13)-(47,114) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.mobile, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (49,13)-(49,99) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.company, Localization.Organization, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            ");
#nullable restore
#line (50,13)-(50,115) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.company, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (52,13)-(52,100) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.department, Localization.Department, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (53,13)-(53,117) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.department, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (55,13)-(55,91) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.office, Localization.Office, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (56,13)-(56,111) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.office, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (58,13)-(58,100) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.workPosition, Localization.WorkPosition, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (59,13)-(59,117) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.workPosition, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                    \r\n            ");
#nullable restore
#line (61,13)-(61,108) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.LabelFor(m => m.additionalContacts, Localization.AdditionalContacts, new { @class = "EditPersonLabel" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("    \r\n            ");
#nullable restore
#line (62,13)-(62,122) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
       Write(Html.TextBoxFor(m => m.additionalContacts, new { @tabindex = 1, @class = "form-control", @id = "1" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("                    \r\n    </div>\r\n");
#nullable restore
#line (64,1)-(65,1) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
}

#line default
#line hidden
#nullable disable
#nullable restore
#line (66,2)-(66,53) "/Views/Shared/EditorTemplates/SharedPersonDetails.cshtml"
Write(Html.HiddenFor(m => m.expanded));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SharedPersonModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
