#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_StandardSwRequestForm_StandardSwRequestForm), @"mvc.1.0.view", @"/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Mimerex.WebApp.Infrastructure;
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Diagnostics;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    #line 9 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    #line 10 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Localization;

    #line default
    #line hidden
    #line 2 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using System.ComponentModel.DataAnnotations;

    #line default
    #line hidden
    #line 3 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using System.Threading.Tasks;

    #line default
    #line hidden
    #line 5 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"621b15b382fadbe516e5a9fc5ce30897a9a148505b782f35b8eeef00bc9deebb", @"/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_StandardSwRequestForm_StandardSwRequestForm : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Infrastructure.Custom.DynamicModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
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
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            Layout = "~/Views/Shared/_NewTicketCustomFormLayout.cshtml";
            DefineSection("CustomHeading", async() => {
                WriteLiteral("\r\n    <div class=\"page__title\">\r\n        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "621b15b382fadbe516e5a9fc5ce30897a9a148505b782f35b8eeef00bc9deebb7626", async() => {
                    Write(Mimerex.WebApp.Resources.Localization.ServiceRequest);
                }
                );
                __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 26 "/src/Mimerex.WebApp/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml"
__Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    </div>\r\n");
            }
            );
            WriteLiteral("\r\n");
#nullable restore
#line 2 "/src/Mimerex.WebApp/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml"
Write(Html.ValidationSummaryBootstrap(true));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<div class=""col-md-12 no-col-padding form-col"">

    <div id=""CustomFormContent"">

        <div class=""form-group"">
            ");
#nullable restore
#line 9 "/src/Mimerex.WebApp/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml"
       Write(Html.EditorFor(m => m["SWDropList"], "DropDownListField", new { ItemSource = ViewData["listOfSWs"], MimerexLabelResourceString = Mimerex.WebApp.Resources.Localization.SelectApplication, showBlank = true, AdditionalHtmlAttributes = "autofocus" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>

        <div class=""form-group"">
            ");
#nullable restore
#line 13 "/src/Mimerex.WebApp/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml"
       Write(Html.EditorFor(m => m["PCDropList"], "DropDownListField", new { ItemSource = ViewData["listOfPCs"], MimerexLabelResourceString = Mimerex.WebApp.Resources.Localization.SelectTargetComputer, showBlank = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>

        <div class=""form-group"">
            ");
#nullable restore
#line 17 "/src/Mimerex.WebApp/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml"
       Write(Html.EditorFor(m => m["Duvod"], "StringField", new { Class="form-control resizable-box ui-resizable", MimerexLabelResourceString = Mimerex.WebApp.Resources.Localization.JustificationOfTheRequest, IsLongText = false, AutoFocus = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>

    </div>

    <div class=""form-buttons"">
        <button tabindex=""1"" type=""submit"" class=""btn btn-primary btn-command""");
            BeginWriteAttribute("value", " value=\"", 1453, "\"", 1461, 0);
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 23 "/src/Mimerex.WebApp/Views/StandardSwRequestForm/StandardSwRequestForm.cshtml"
                                                                                                                 Write(Mimerex.WebApp.Resources.Localization.Ok);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n    </div>\r\n\r\n</div>\r\n\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Infrastructure.Custom.DynamicModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
