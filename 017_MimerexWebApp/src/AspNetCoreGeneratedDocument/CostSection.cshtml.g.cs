#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_CostSection), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/CostSection.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line 1 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
    using Mimerex.WebApp.Models.Metadata;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
    using Mimerex.WebApp.Infrastructure;

    #line default
    #line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"688ecb4d27b2caecba0c552a92b4ad05bf882aba737da529e308fed1286887ae", @"/Views/Shared/EditorTemplates/CostSection.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views_Shared_EditorTemplates_CostSection : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.WorkTimeCostModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 7 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
  
    string dateTarget = (string) ViewData["dateTarget"];

    string bjqdpf = DateTimeFormatInfoExtensions.JqueryShortDatePattern(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);

    bool onlyNoCharge = ViewData["onlyNoCharge"] != null ? (bool)ViewData["onlyNoCharge"] : false;

    string help = (string)ViewData["help"];

    string label = (string)ViewData["label"] ?? Localization.Cost;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"form-section form-group\">\r\n    <div class=\"form-section-name\">\r\n        ");
#nullable restore
#line 21 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
   Write(label);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        <div");
            BeginWriteAttribute("class", " class=\"", 661, "\"", 739, 3);
            WriteAttributeValue("", 669, "admin-form-section-arrow", 669, 24, true);
            WriteAttributeValue(" ", 693, "icon-ic_fluent_", 694, 16, true);
#nullable restore
#line 22 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
WriteAttributeValue("", 709, "chevron_double_up_20_regular", 709, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n    </div>\r\n    <div class=\"clearfix\"></div>\r\n    <div class=\"admin-form-section-area\">\r\n        <div class=\"cost\" data-type=\"cost\" data-url=\"");
#nullable restore
#line 26 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                                            Write(Url.DefaultAction("NonReportedTime","Person"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-person=\"");
#nullable restore
#line 26 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                                                                                                  Write(PersonPrincipal.CurrentPersonId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-date=\"");
#nullable restore
#line 26 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                                                                                                                              Write(Html.Encode(dateTarget));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-datepattern=\"");
#nullable restore
#line 26 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                                                                                                                                                             Write(bjqdpf);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n");
#nullable restore
#line 27 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                if (Model.ShowOnlyNoCharge == null || Model.ShowOnlyNoCharge == false)
                {
                    if (!onlyNoCharge)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span class=\"pull-left\">\r\n                    ");
#nullable restore
#line 32 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
               Write(Html.LabelFor(m => m.WorkTimeText, Localization.Work));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    <div class=\"input-group\">\r\n                        ");
#nullable restore
#line 34 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                   Write(Html.TextBoxFor(m => m.WorkTimeText, new { @class = "form-control work-time", placeholder = Localization.HoursMinutesPlaceholder, tabindex = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 35 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                        if (Model.ShowAutoTimeButton)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                            <span class=""input-group-btn auto-time-span"">
                                <button tabindex=""1"" class=""btn btn-default auto-time pull-left"" type=""button"">&lt;</button>
                            </span>
");
#nullable restore
#line 40 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </div>\r\n                    ");
#nullable restore
#line 42 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
               Write(Html.ValidationMessageFor(m => m.WorkTimeText));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                </span>\r\n                <span class=\"pull-left\">\r\n                    ");
#nullable restore
#line 46 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
               Write(Html.LabelFor(m => m.TravelTimeText, Localization.TravelTime));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 47 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
               Write(Html.TextBoxFor(m => m.TravelTimeText, new { @class = "form-control", placeholder = Localization.HoursMinutesPlaceholder, tabindex = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 48 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
               Write(Html.ValidationMessageFor(m => m.TravelTimeText));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </span>\r\n                <span class=\"pull-left\">\r\n                    ");
#nullable restore
#line 51 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
               Write(Html.EditorFor(m => m.TravelDistance, "DoubleField", new { placeholder = Localization.Km, helpTitle = Localization.Travel, help = "" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </span>\r\n                <div class=\"clearfix\"></div>\r\n");
#nullable restore
#line 54 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                    }
                }
            

#line default
#line hidden
#nullable disable
#nullable restore
#line 56 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
             if (Model.ShowOnlyNoCharge == null || Model.ShowOnlyNoCharge == true)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"checkbox \">\r\n                    <label>\r\n                        ");
#nullable restore
#line 59 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                   Write(Html.CheckBoxFor(m => m.DontCharge, new { value = "1" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        ");
#nullable restore
#line 60 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                   Write(Localization.DontCharge);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </label>\r\n                </div>\r\n");
#nullable restore
#line 63 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
    }

    if (!string.IsNullOrWhiteSpace(label) && !String.IsNullOrEmpty(help))
    {
        if (Model.ShowOnlyNoCharge == null || Model.ShowOnlyNoCharge == false)
        {
            if (!onlyNoCharge)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span class=\"help-block\">");
#nullable restore
#line 70 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
                                    Write(help);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 71 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
            }
        }
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("            ");
#nullable restore
#line 74 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
       Write(Html.HiddenFor(m => m.Date));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 75 "/src/src/Mimerex.WebApp/Views/Shared/EditorTemplates/CostSection.cshtml"
       Write(Html.HiddenFor(m => m.ActId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n        </div>\r\n    </div>\r\n</div>\r\n");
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
