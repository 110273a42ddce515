#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_Cost), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/Cost.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    #nullable restore
    #line 1 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
    using Mimerex.WebApp.Models.Metadata;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
    using Mimerex.WebApp.Infrastructure;

    #line default
    #line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"ec7b1c61835761380c5342a7f7bf0a91aecaddbafa1221d4a830053e12ebda1e", @"/Views/Shared/EditorTemplates/Cost.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views_Shared_EditorTemplates_Cost : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.WorkTimeCostModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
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
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_Help", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 7 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
  
    string dateTarget = (string) ViewData["dateTarget"];

    string bjqdpf = DateTimeFormatInfoExtensions.JqueryShortDatePattern(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);

    bool onlyNoCharge = ViewData["onlyNoCharge"] != null ? (bool)ViewData["onlyNoCharge"] : false;

    string help = (string)ViewData["help"];

    string label = (string)ViewData["label"];

#line default
#line hidden
#nullable disable
            WriteLiteral("   \r\n<div class=\"cost\" data-type=\"cost\" data-url=\"");
#nullable restore
#line 20 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                                            Write(Url.DefaultAction("NonReportedTime","Person"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-person=\"");
#nullable restore
#line 20 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                                                                                                  Write(PersonPrincipal.CurrentPersonId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-date=\"");
#nullable restore
#line 20 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                                                                                                                              Write(Html.Encode(dateTarget));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-datepattern=\"");
#nullable restore
#line 20 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                                                                                                                                                             Write(bjqdpf);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n");
#nullable restore
#line 21 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
        if (Model.ShowOnlyNoCharge == null || Model.ShowOnlyNoCharge == false)
        {
            if (!onlyNoCharge)
            {
                if (!string.IsNullOrWhiteSpace(label))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("title", " title=\"", 926, "\"", 939, 1);
#nullable restore
#line 25 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
WriteAttributeValue("", 934, help, 934, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <label>");
#nullable restore
#line 26 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                     Write(label);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 27 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                        if(!String.IsNullOrEmpty(help))
                        {
                            var vdd = new ViewDataDictionary(metadataProvider: new EmptyModelMetadataProvider(), modelState: new ModelStateDictionary())
                            {
                                { "helpTitle", help },
                                { "onclick", "ShowOrHideColumnDesription(this); return false;" }
                            };

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "ec7b1c61835761380c5342a7f7bf0a91aecaddbafa1221d4a830053e12ebda1e7766", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line 35 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                                                __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = vdd;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                    <span class=\"help-block column-description\">");
#nullable restore
#line 36 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                                                          Write(help);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 37 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line 39 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span class=\"pull-left\">\r\n            ");
#nullable restore
#line 41 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
       Write(Html.LabelFor(m => m.WorkTimeText, Localization.Work));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"input-group\">\r\n                ");
#nullable restore
#line 43 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
           Write(Html.TextBoxFor(m => m.WorkTimeText, new { @class = "form-control work-time", placeholder = Localization.HoursMinutesPlaceholder, tabindex = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("               \r\n");
#nullable restore
#line 44 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                if(Model.ShowAutoTimeButton)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <span class=""input-group-btn auto-time-span"">
                        <button tabindex=""1"" class=""btn btn-default auto-time pull-left"" type=""button"">&lt;</button>
                    </span>
");
#nullable restore
#line 49 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n            ");
#nullable restore
#line 51 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
       Write(Html.ValidationMessageFor(m => m.WorkTimeText));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n        </span>\r\n        <span class=\"pull-left\">\r\n            ");
#nullable restore
#line 55 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
       Write(Html.LabelFor(m => m.TravelTimeText, Localization.TravelTime));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 56 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
       Write(Html.TextBoxFor(m => m.TravelTimeText, new { @class = "form-control", placeholder = Localization.HoursMinutesPlaceholder, tabindex = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 57 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
       Write(Html.ValidationMessageFor(m => m.TravelTimeText));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </span>\r\n        <span class=\"pull-left\">\r\n            ");
#nullable restore
#line 60 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
       Write(Html.EditorFor(m => m.TravelDistance, "DoubleField", new { placeholder = Localization.Km, helpTitle = Localization.Travel, help = "" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </span>\r\n        <div class=\"clearfix\"></div>\r\n");
#nullable restore
#line 63 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
           }
       }
    

#line default
#line hidden
#nullable disable
#nullable restore
#line 65 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
     if(Model.ShowOnlyNoCharge == null || Model.ShowOnlyNoCharge == true)  {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"checkbox \">\r\n            <label>\r\n                ");
#nullable restore
#line 68 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
           Write(Html.CheckBoxFor(m => m.DontCharge, new { value = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 69 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
           Write(Localization.DontCharge);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </label>\r\n        </div>\r\n");
#nullable restore
#line 72 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
    }

    if(!String.IsNullOrWhiteSpace(label) && !String.IsNullOrEmpty(help))
    {
        if (Model.ShowOnlyNoCharge == null || Model.ShowOnlyNoCharge == false)
        {
            if (!onlyNoCharge)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span class=\"help-block\">");
#nullable restore
#line 79 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
                            Write(help);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 80 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
            }
        }
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
#nullable restore
#line 83 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
Write(Html.HiddenFor(m => m.Date));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 84 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/Cost.cshtml"
Write(Html.HiddenFor(m => m.ActId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.WorkTimeCostModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
