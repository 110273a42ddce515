#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Ticket_Detail_Tasks__Task), @"mvc.1.0.view", @"/Views/Ticket/Detail/Tasks/_Task.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Diagnostics;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
    using global::Microsoft.AspNetCore.Localization;
    using global::Microsoft.AspNetCore.Mvc.Localization;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.Routing;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    using global::Microsoft.AspNetCore.Mvc.ViewComponents;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    #line default
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"041305cc582c557ab475ea14d004156338e1f044d7c6295d0c8a13384a9dcad4", @"/Views/Ticket/Detail/Tasks/_Task.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Ticket/Detail/Tasks/_Task.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Ticket_Detail_Tasks__Task : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.SD.Ticket.TicketTaskViewModel>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tasks__item-title", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tasks__date-text", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tasks__date-input is-hidden", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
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
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::Mimerex.WebApp.TagHelpers.Inputs.DateTime __Mimerex_WebApp_TagHelpers_Inputs_DateTime;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 2 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
    bool hasDate = Model.DueDate.HasValue;
    string dateText = hasDate ? Model.DueDate.Value.ToShortDateString() : "";
    string isoDate = hasDate ? Model.DueDate.Value.ToString("yyyy-MM-dd") : "";

#line default
#line hidden
#nullable disable
            WriteLiteral("<div");
            BeginWriteAttribute("class", " class=\"", 346, "\"", 413, 2);
            WriteAttributeValue("", 354, "tasks__item", 354, 11, true);
            WriteAttributeValue(" ", 365, Model.IsCompleted ? "tasks__item--done" : "", 366, 47, false);
            EndWriteAttribute();
            WriteLiteral(" data-id=\"");
#nullable restore
#line 10 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
              Write(Model.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-order=\"");
#nullable restore
#line 10 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
                                   Write(Model.DisplayOrder);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-date=\"");
#nullable restore
#line 10 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
                                                        Write(isoDate);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("draggable", " draggable=\"", 488, "\"", 539, 1);
#nullable restore
#line 10 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 500, Model.IsCompleted ? "false" : "true", 500, 39, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n    <span");
            BeginWriteAttribute("class", " class=\"", 552, "\"", 626, 4);
            WriteAttributeValue("", 560, "tasks__icon", 560, 11, true);
            WriteAttributeValue(" ", 571, "icon-ic_fluent_", 572, 16, true);
            WriteAttributeValue("", 587, "re_order_dots_vertical_20_regular", 587, 22, false);
            WriteAttributeValue(" ", 609, "tasks__item-drag", 610, 17, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 627, "\"", 662, 1);
#nullable restore
#line 11 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 635, Mimerex.WebApp.Resources.Localization.DragToReorder, 635, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n    <div class=\"tasks__item-content\">\r\n        <fluent-button class=\"tasks__item-toggle\" appearance=\"transparent\" icon-only>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 816, "\"", 886, 4);
            WriteAttributeValue("", 824, "tasks__icon", 824, 11, true);
            WriteAttributeValue(" ", 835, "icon-ic_fluent_", 836, 16, true);
            WriteAttributeValue("", 851, "circle_20_regular", 851, 16, false);
            WriteAttributeValue(" ", 867, "tasks__toggle-todo", 868, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 887, "\"", 913, 1);
#nullable restore
#line 14 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 895, Mimerex.WebApp.Resources.Localization.ToDo, 895, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"></span>
            <span");
            BeginWriteAttribute("class", " class=\"", 941, "\"", 1013, 4);
            WriteAttributeValue("", 949, "tasks__icon", 949, 11, true);
            WriteAttributeValue(" ", 960, "icon-ic_fluent_", 961, 16, true);
            WriteAttributeValue("", 976, "checkmark_circle_20_regular", 976, 17, false);
            WriteAttributeValue(" ", 993, "tasks__toggle-hover", 994, 20, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1014, "\"", 1044, 1);
#nullable restore
#line 15 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1022, Mimerex.WebApp.Resources.Localization.Complete, 1022, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 1072, "\"", 1149, 4);
            WriteAttributeValue("", 1080, "tasks__icon", 1080, 11, true);
            WriteAttributeValue(" ", 1091, "icon-ic_fluent_", 1092, 16, true);
            WriteAttributeValue("", 1107, "checkmark_circle_20_filled", 1107, 23, false);
            WriteAttributeValue(" ", 1130, "tasks__toggle-done", 1131, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1150, "\"", 1181, 1);
#nullable restore
#line 16 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1158, Mimerex.WebApp.Resources.Localization.Completed, 1158, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 1209, "\"", 1279, 4);
            WriteAttributeValue("", 1217, "tasks__icon", 1217, 11, true);
            WriteAttributeValue(" ", 1228, "icon-ic_fluent_", 1229, 16, true);
            WriteAttributeValue("", 1244, "circle_20_regular", 1244, 16, false);
            WriteAttributeValue(" ", 1260, "tasks__toggle-open", 1261, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1280, "\"", 1308, 1);
#nullable restore
#line 17 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1288, Mimerex.WebApp.Resources.Localization.Reopen, 1288, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>\r\n        </fluent-button>\r\n        <div class=\"tasks__item-info\">\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "041305cc582c557ab475ea14d004156338e1f044d7c6295d0c8a13384a9dcad412761", async() => {
                Write(Model.Title);
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 19 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
AddHtmlAttributeValue("", 1442, Model.Title, 1442, 12, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            __Mimerex_WebApp_TagHelpers_Text.Truncate = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("truncate", __Mimerex_WebApp_TagHelpers_Text.Truncate, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Text.Intent =  global::Mimerex.WebApp.TagHelpers.TextIntent.normal ;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n            <fluent-text-input class=\"tasks__item-input is-hidden\" maxlength=\"255\"");
            BeginWriteAttribute("value", " value=\"", 1590, "\"", 1610, 1);
#nullable restore
#line 20 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1598, Model.Title, 1598, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" appearance=""underline""></fluent-text-input>
        </div>
        <div");
            BeginWriteAttribute("class", " class=\"", 1685, "\"", 1751, 2);
            WriteAttributeValue("", 1693, "tasks__item-date", 1693, 16, true);
            WriteAttributeValue(" ", 1709, hasDate ? "tasks__item-date--set" : "", 1710, 41, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1752, "\"", 1785, 1);
#nullable restore
#line 22 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 1760, Mimerex.WebApp.Resources.Localization.SetDeadline, 1760, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 1806, "\"", 1879, 4);
            WriteAttributeValue("", 1814, "tasks__icon", 1814, 11, true);
            WriteAttributeValue(" ", 1825, "icon-ic_fluent_", 1826, 16, true);
            WriteAttributeValue("", 1841, "calendar_add_20_regular", 1841, 22, false);
            WriteAttributeValue(" ", 1863, "tasks__date-add", 1864, 16, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 1907, "\"", 1992, 4);
            WriteAttributeValue("", 1915, "tasks__icon", 1915, 11, true);
            WriteAttributeValue(" ", 1926, "icon-ic_fluent_", 1927, 16, true);
            WriteAttributeValue("", 1942, "calendar_add_20_filled", 1942, 28, false);
            WriteAttributeValue(" ", 1970, "tasks__date-add-hover", 1971, 22, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            <span");
            BeginWriteAttribute("class", " class=\"", 2020, "\"", 2091, 4);
            WriteAttributeValue("", 2028, "tasks__icon", 2028, 11, true);
            WriteAttributeValue(" ", 2039, "icon-ic_fluent_", 2040, 16, true);
            WriteAttributeValue("", 2055, "calendar_20_regular", 2055, 19, false);
            WriteAttributeValue(" ", 2074, "tasks__date-icon", 2075, 17, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "041305cc582c557ab475ea14d004156338e1f044d7c6295d0c8a13384a9dcad418762", async() => {
                Write(dateText);
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 31 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
AddHtmlAttributeValue("", 2158, dateText, 2158, 9, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-datetime", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "041305cc582c557ab475ea14d004156338e1f044d7c6295d0c8a13384a9dcad420537", async() => {
            }
            );
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Inputs.DateTime>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Inputs_DateTime);
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.For = ModelExpressionProvider.CreateModelExpression(ViewData, __model => __model.DueDate);
            __tagHelperExecutionContext.AddTagHelperAttribute("asp-for", __Mimerex_WebApp_TagHelpers_Inputs_DateTime.For, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.DateOnly = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("date-only", __Mimerex_WebApp_TagHelpers_Inputs_DateTime.DateOnly, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.ShowLabel = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("show-label", __Mimerex_WebApp_TagHelpers_Inputs_DateTime.ShowLabel, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Inputs_DateTime.Class = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
        </div>
        <div class=""tasks__item-actions"">
            <button type=""button"" class=""tasks__action tasks__action--delete""");
            BeginWriteAttribute("title", " title=\"", 2444, "\"", 2473, 1);
#nullable restore
#line 37 "/Views/Ticket/Detail/Tasks/_Task.cshtml"
WriteAttributeValue("", 2452, Mimerex.WebApp.Resources.Localization.Delete2, 2452, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span");
            BeginWriteAttribute("class", " class=\"", 2498, "\"", 2569, 4);
            WriteAttributeValue("", 2506, "tasks__icon", 2506, 11, true);
            WriteAttributeValue(" ", 2517, "icon-ic_fluent_", 2518, 16, true);
            WriteAttributeValue("", 2533, "delete_20_regular", 2533, 17, false);
            WriteAttributeValue(" ", 2550, "tasks__action-icon", 2551, 19, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n                <span");
            BeginWriteAttribute("class", " class=\"", 2601, "\"", 2684, 4);
            WriteAttributeValue("", 2609, "tasks__icon", 2609, 11, true);
            WriteAttributeValue(" ", 2620, "icon-ic_fluent_", 2621, 16, true);
            WriteAttributeValue("", 2636, "delete_20_filled", 2636, 23, false);
            WriteAttributeValue(" ", 2659, "tasks__action-icon-hover", 2660, 25, true);
            EndWriteAttribute();
            WriteLiteral(@"></span>
            </button>
        </div>
    </div>
</div>");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.SD.Ticket.TicketTaskViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
