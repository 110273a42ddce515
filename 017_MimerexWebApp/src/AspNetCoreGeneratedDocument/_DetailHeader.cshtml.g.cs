#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Detail__DetailHeader), @"mvc.1.0.view", @"/Views/Shared/Detail/_DetailHeader.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line default
    #line hidden
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    #line default
    #line hidden
    #line 2 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Localization;

    #line default
    #line hidden
    #line 3 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"
    using Microsoft.Extensions.Options;

    #line default
    #line hidden
    #line 4 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"
    using Newtonsoft.Json;

    #line default
    #line hidden
    #line 5 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 9 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #line 10 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Models.Detail;

    #line default
    #line hidden
    #line 11 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 12 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 13 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 14 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 15 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 16 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.TagHelpers.Badges;

    #line default
    #line hidden
    #line 1 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\Shared\Detail\_DetailHeader.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #line 2 "C:\Mimerex\MIMEREX_MAIN_R\WebApp\Views\Shared\Detail\_DetailHeader.cshtml"
    using System.Web;

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"cc61885d8a18184b230e7f17334b972370af4173e1348dac106f4e458ad31da4", @"/Views/Shared/Detail/_DetailHeader.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Detail/_DetailHeader.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Detail__DetailHeader : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Detail.DetailBaseHeaderModel>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("slot", new global::Microsoft.AspNetCore.Html.HtmlString("end"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "tab-count", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private global::Mimerex.WebApp.TagHelpers.Badges.Badge __Mimerex_WebApp_TagHelpers_Badges_Badge;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"item-detail__detail__header detail-header__link-copy\">\r\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "cc61885d8a18184b230e7f17334b972370af4173e1348dac106f4e458ad31da45085", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
            WriteLiteral(Model.Header.Path);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("name", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = Model.Header;
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
            await rip(Model);

#line default
#line hidden
#nullable disable
#nullable restore
            if (Model.Header.ShowGeneralCopyButton)
            {

#line default
#line hidden
#nullable disable
#nullable restore
            Write(Html.DisplayFor(m => m.Header.Url, "CopyTextButton"));

#line default
#line hidden
#nullable disable
#nullable restore
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\r\n");
            WriteLiteral("\r\n<script>\r\n    function changeTab(parent, communicationTabText) {\r\n        $(\'.\' + parent).find(\'.tab-display-name\').text(communicationTabText);\r\n    }\r\n</script>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Detail.DetailBaseHeaderModel> Html { get; private set; } = default!;

#nullable restore

        private async System.Threading.Tasks.Task rip(Mimerex.WebApp.Models.Detail.DetailBaseHeaderModel Model) {

#nullable disable
            WriteLiteral("        <div class=\"item-detail__detail__tabs_wrapper\">\r\n            <fluent-tablist class=\"item-detail__detail__tabs\"");
            BeginWriteAttribute("activeid", " activeid=\"", 630, "\"", 657, 1);
#nullable restore
            WriteAttributeValue("", 641, Model.ActiveTab, 641, 16, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
            await riq(Model);

#line default
#line hidden
#nullable disable
            WriteLiteral("                <fluent-tab class=\"dropdown item-detail__detail__tabs__tab item-detail__detail__tabs__tab_dots\"");
            BeginWriteAttribute("title", " title=\"", 864, "\"", 890, 1);
#nullable restore
            WriteAttributeValue("", 872, Mimerex.WebApp.Resources.Localization.More, 872, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" style=\"display: none;\">\r\n                    <a href=\"#\" class=\"no-collapse\" data-toggle=\"dropdown\">\r\n                        <i");
            BeginWriteAttribute("class", " class=\"", 1020, "\"", 1062, 2);
            WriteAttributeValue("", 1028, "icon-ic_fluent_", 1028, 15, true);
#nullable restore
            WriteAttributeValue("", 1043, "more_horizontal_20_regular", 1043, 19, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i>\r\n                    </a>\r\n                    <ul class=\"dropdown-menu\">\r\n                        <fluent-tablist class=\"item-detail__detail__tabs__tab_dots-dropdown\" orientation=\"vertical\" role=\"menu\">\r\n                        </fluent-tablist>\r\n                    </ul>\r\n                </fluent-tab>\r\n            </fluent-tablist>\r\n        </div>\r\n");
        }
#nullable restore

        private async System.Threading.Tasks.Task riq(Mimerex.WebApp.Models.Detail.DetailBaseHeaderModel model) {

#nullable disable
#nullable restore
            int tabCount = 0;

#line default
#line hidden
#nullable disable
#nullable restore
            foreach (var tab in model.Tabs)
            {

#line default
#line hidden
#nullable disable
#nullable restore
                ++tabCount;

#line default
#line hidden
#nullable disable
#nullable restore
                if (tab.SingleTab)
                {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                <fluent-tab");
                    BeginWriteAttribute("id", " id=\"", 1681, "\"", 1695, 1);
#nullable restore
                    WriteAttributeValue("", 1686, tab.Name, 1686, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 1696, "\"", 1831, 3);
                    WriteAttributeValue("", 1704, "item-detail__detail__tabs__tab", 1704, 30, true);
                    WriteAttributeValue(" ", 1734, "item-detail__detail__tabs__tab_href", 1735, 36, true);
#nullable restore
                    WriteAttributeValue(" ", 1770, tab.Active ? "item-detail__detail__tabs__tab-active" : "", 1771, 60, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("title", " title=\"", 1832, "\"", 1856, 1);
#nullable restore
                    WriteAttributeValue("", 1840, tab.DisplayName, 1840, 16, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("tab-name", " tab-name=\"", 1857, "\"", 1877, 1);
#nullable restore
                    WriteAttributeValue("", 1868, tab.Name, 1868, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("tab-order", " tab-order=\"", 1878, "\"", 1899, 1);
#nullable restore
                    WriteAttributeValue("", 1890, tabCount, 1890, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                    ");
#nullable restore
                    Write(tab.DisplayName);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n");
#nullable restore
                    if (tab.StartIcon != null)
                    {

#line default
#line hidden
#nullable disable
                        WriteLiteral("                        <span slot=\"start\"");
                        BeginWriteAttribute("class", " class=\"", 2055, "\"", 2166, 4);
#nullable restore
                        WriteAttributeValue("", 2063, tab.StartIcon.HandlerName, 2063, 26, false);

#line default
#line hidden
#nullable disable
                        WriteAttributeValue(" ", 2089, "item-detail__detail__tabs__tab-start-icon", 2090, 42, true);
                        WriteAttributeValue(" ", 2131, "icon-ic_fluent_", 2132, 16, true);
#nullable restore
                        WriteAttributeValue("", 2147, tab.StartIcon.Name, 2147, 19, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        BeginWriteAttribute("title", " title=\"", 2167, "\"", 2201, 1);
#nullable restore
                        WriteAttributeValue("", 2175, tab.StartIcon.Description, 2175, 26, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral("></span>\r\n");
#nullable restore
                    }

#line default
#line hidden
#nullable disable
#nullable restore
                    if (tab.ShowTabCount)
                    {

#line default
#line hidden
#nullable disable
                        WriteLiteral("                        ");
                        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-badge", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "cc61885d8a18184b230e7f17334b972370af4173e1348dac106f4e458ad31da415498", async() => {
                            WriteLiteral("-");
                        }
                        );
                        __Mimerex_WebApp_TagHelpers_Badges_Badge = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Badges.Badge>();
                        __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Badges_Badge);
                        __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
#nullable restore
                        __Mimerex_WebApp_TagHelpers_Badges_Badge.Intent = Mimerex.WebApp.TagHelpers.Badges.BadgeIntent.detailTab;

#line default
#line hidden
#nullable disable
                        __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Badges_Badge.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                        __Mimerex_WebApp_TagHelpers_Badges_Badge.Class = (string)__tagHelperAttribute_1.Value;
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
                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                </fluent-tab>\r\n");
#nullable restore
                }
                else
                {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                <fluent-tab");
                    BeginWriteAttribute("id", " id=\"", 2533, "\"", 2547, 1);
#nullable restore
                    WriteAttributeValue("", 2538, tab.Name, 2538, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 2548, "\"", 2706, 5);
                    WriteAttributeValue("", 2556, "item-detail__detail__tabs__tab", 2556, 30, true);
                    WriteAttributeValue(" ", 2586, "item-detail__detail__tabs__tab_href", 2587, 36, true);
#nullable restore
                    WriteAttributeValue(" ", 2622, tab.Active ? "item-detail__detail__tabs__tab-active" : "", 2623, 60, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 2683, "has-menu", 2684, 9, true);
#nullable restore
                    WriteAttributeValue(" ", 2692, tab.TabClass, 2693, 13, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("tab-name", " tab-name=\"", 2707, "\"", 2727, 1);
#nullable restore
                    WriteAttributeValue("", 2718, tab.Name, 2718, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("title", " title=\"", 2728, "\"", 2752, 1);
#nullable restore
                    WriteAttributeValue("", 2736, tab.DisplayName, 2736, 16, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" data-tabMode=\"");
#nullable restore
                    Write(tab.TabMode);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\"");
                    BeginWriteAttribute("tab-order", " tab-order=\"", 2781, "\"", 2802, 1);
#nullable restore
                    WriteAttributeValue("", 2793, tabCount, 2793, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n");
#nullable restore
                    if (tab.StartIcon != null)
                    {

#line default
#line hidden
#nullable disable
                        WriteLiteral("                        <span slot=\"start\"");
                        BeginWriteAttribute("class", " class=\"", 2920, "\"", 3031, 4);
#nullable restore
                        WriteAttributeValue("", 2928, tab.StartIcon.HandlerName, 2928, 26, false);

#line default
#line hidden
#nullable disable
                        WriteAttributeValue(" ", 2954, "item-detail__detail__tabs__tab-start-icon", 2955, 42, true);
                        WriteAttributeValue(" ", 2996, "icon-ic_fluent_", 2997, 16, true);
#nullable restore
                        WriteAttributeValue("", 3012, tab.StartIcon.Name, 3012, 19, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        BeginWriteAttribute("title", " title=\"", 3032, "\"", 3066, 1);
#nullable restore
                        WriteAttributeValue("", 3040, tab.StartIcon.Description, 3040, 26, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral("></span>\r\n");
#nullable restore
                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                    <span class=\"tab-display-name\"");
                    BeginWriteAttribute("style", " style=\"", 3150, "\"", 3191, 3);
                    WriteAttributeValue("", 3158, "anchor-name:", 3158, 12, true);
                    WriteAttributeValue(" ", 3170, "--tab-menu-", 3171, 12, true);
#nullable restore
                    WriteAttributeValue("", 3182, tabCount, 3182, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">");
#nullable restore
                    Write(tab.DisplayName);

#line default
#line hidden
#nullable disable
                    WriteLiteral("</span>\r\n");
#nullable restore
                    if (tab.ShowTabCount)
                    {

#line default
#line hidden
#nullable disable
                        WriteLiteral("                        ");
                        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-badge", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "cc61885d8a18184b230e7f17334b972370af4173e1348dac106f4e458ad31da423383", async() => {
                            WriteLiteral("-");
                        }
                        );
                        __Mimerex_WebApp_TagHelpers_Badges_Badge = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Badges.Badge>();
                        __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Badges_Badge);
                        __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
#nullable restore
                        __Mimerex_WebApp_TagHelpers_Badges_Badge.Intent = Mimerex.WebApp.TagHelpers.Badges.BadgeIntent.detailTab;

#line default
#line hidden
#nullable disable
                        __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Badges_Badge.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                        __Mimerex_WebApp_TagHelpers_Badges_Badge.Class = (string)__tagHelperAttribute_1.Value;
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
                    }

#line default
#line hidden
#nullable disable
#nullable restore
                    if (tab.EndIcon != null)
                    {

#line default
#line hidden
#nullable disable
                        WriteLiteral("                        <span slot=\"end\"");
                        BeginWriteAttribute("class", " class=\"", 3520, "\"", 3643, 5);
#nullable restore
                        WriteAttributeValue("", 3528, tab.EndIcon.HandlerName, 3528, 24, false);

#line default
#line hidden
#nullable disable
                        WriteAttributeValue(" ", 3552, "item-detail__detail__tabs__tab-icon", 3553, 36, true);
                        WriteAttributeValue(" ", 3588, "icon-ic_fluent_", 3589, 16, true);
#nullable restore
                        WriteAttributeValue("", 3604, tab.EndIcon.Name, 3604, 17, false);
                        WriteAttributeValue(" ", 3621, tab.EndIcon.CssClass, 3622, 21, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        BeginWriteAttribute("title", " title=\"", 3644, "\"", 3676, 1);
#nullable restore
                        WriteAttributeValue("", 3652, tab.EndIcon.Description, 3652, 24, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral("></span>\r\n");
#nullable restore
                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                    <fluent-menu slot=\"end\" class=\"tab-menu__expander\">\r\n                        <fluent-menu-button slot=\"trigger\" tabindex=\"0\" aria-haspopup=\"true\" aria-expanded=\"false\" icon-only");
                    BeginWriteAttribute("class", " class=\"", 3907, "\"", 3969, 2);
                    WriteAttributeValue("", 3915, "tab-menu", 3915, 8, true);
#nullable restore
                    WriteAttributeValue(" ", 3923, tab.EndIcon != null ? "tab-menu-icon" : "", 3924, 45, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" appearance=\"transparent\" onclick=\"event.stopPropagation();\">\r\n                        </fluent-menu-button>\r\n\r\n                        <fluent-menu-list class=\"communication-tab-menu\"");
                    BeginWriteAttribute("style", " style=\"", 4154, "\"", 4199, 3);
                    WriteAttributeValue("", 4162, "position-anchor:", 4162, 16, true);
                    WriteAttributeValue(" ", 4178, "--tab-menu-", 4179, 12, true);
#nullable restore
                    WriteAttributeValue("", 4190, tabCount, 4190, 9, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n");
#nullable restore
                    foreach (var item in tab.ChildTabs)
                    {
                        var type = item.Type;

#line default
#line hidden
#nullable disable

#nullable restore
                        switch (type)
                        {
                            case TabType.Common:
                                var strChecked = item.Active ? "true" : null;

#line default
#line hidden
#nullable disable

#nullable restore
                                if (item.IsRadioButton)
                                {
                                    if (item.TabMode == Mimerex.WebApp.Models.Detail.DetailTabMode.Communication)
                                    {

#line default
#line hidden
#nullable disable
                            WriteLiteral("                                                    <fluent-menu-item role=\"menuitemradio\" class=\"item-detail__detail__tabs__tab_href item-detail__detail__tabs__tab_submenu\"");
                            BeginWriteAttribute("tab-name", " tab-name=\"", 5012, "\"", 5032, 1);
#nullable restore
                            WriteAttributeValue("", 5023, tab.Name, 5023, 9, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            BeginWriteAttribute("onclick", " onclick=\"", 5033, "\"", 5091, 6);
                            WriteAttributeValue("", 5043, "changeTab(\'", 5043, 11, true);
#nullable restore
                            WriteAttributeValue("", 5054, tab.TabClass, 5054, 13, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue("", 5067, "\',", 5067, 2, true);
                            WriteAttributeValue(" ", 5069, "\'", 5070, 2, true);
#nullable restore
                            WriteAttributeValue("", 5071, item.DisplayName, 5071, 17, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue("", 5088, "\');", 5088, 3, true);
                            EndWriteAttribute();
                            BeginWriteAttribute("checked", " checked=\"", 5092, "\"", 5114, 1);
#nullable restore
                            WriteAttributeValue("", 5102, strChecked, 5102, 12, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                                                        ");
#nullable restore
                            Write(item.DisplayName);

#line default
#line hidden
#nullable disable
                            WriteLiteral("\r\n                                                    </fluent-menu-item>\r\n");
#nullable restore
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
                            WriteLiteral("                                                    <fluent-menu-item role=\"menuitemradio\" class=\"item-detail__detail__tabs__tab_href item-detail__detail__tabs__tab_submenu\"");
                            BeginWriteAttribute("tab-name", " tab-name=\"", 5595, "\"", 5615, 1);
#nullable restore
                            WriteAttributeValue("", 5606, tab.Name, 5606, 9, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            WriteLiteral(" data-tabMode=\"");
#nullable restore
                            Write(item.TabMode);

#line default
#line hidden
#nullable disable
                            WriteLiteral("\"");
                            BeginWriteAttribute("checked", " checked=\"", 5645, "\"", 5667, 1);
#nullable restore
                            WriteAttributeValue("", 5655, strChecked, 5655, 12, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                                                        ");
#nullable restore
                            Write(item.DisplayName);

#line default
#line hidden
#nullable disable
                            WriteLiteral("\r\n                                                    </fluent-menu-item>\r\n");
#nullable restore
                                    }
                                }
                                else
                                {
                                    var activek = item.Active ? "active-mode" : "";
                                    var iconc = item.Active ? "icon-ic_fluent_checkmark_20_regular" : "";

#line default
#line hidden
#nullable disable

#nullable restore
                                    if (item.TabMode == Mimerex.WebApp.Models.Detail.DetailTabMode.Communication)
                                    {

#line default
#line hidden
#nullable disable
                            WriteLiteral("                                                    <fluent-menu-item");
                            BeginWriteAttribute("class", " class=\"", 6455, "\"", 6550, 3);
                            WriteAttributeValue("", 6463, "item-detail__detail__tabs__tab_href", 6463, 35, true);
                            WriteAttributeValue(" ", 6498, "item-detail__detail__tabs__tab_submenu", 6499, 39, true);
#nullable restore
                            WriteAttributeValue(" ", 6537, activek, 6538, 12, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            BeginWriteAttribute("tab-name", " tab-name=\"", 6551, "\"", 6571, 1);
#nullable restore
                            WriteAttributeValue("", 6562, tab.Name, 6562, 9, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            BeginWriteAttribute("onclick", " onclick=\"", 6572, "\"", 6630, 6);
                            WriteAttributeValue("", 6582, "changeTab(\'", 6582, 11, true);
#nullable restore
                            WriteAttributeValue("", 6593, tab.TabClass, 6593, 13, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue("", 6606, "\',", 6606, 2, true);
                            WriteAttributeValue(" ", 6608, "\'", 6609, 2, true);
#nullable restore
                            WriteAttributeValue("", 6610, item.DisplayName, 6610, 17, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue("", 6627, "\');", 6627, 3, true);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                                                        <div");
                            BeginWriteAttribute("class", " class=\"", 6694, "\"", 6730, 2);
#nullable restore
                            WriteAttributeValue("", 6702, iconc, 6702, 13, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue(" ", 6715, "tab-check-icon", 6716, 15, true);
                            EndWriteAttribute();
                            WriteLiteral("></div>");
#nullable restore
                            Write(item.DisplayName);

#line default
#line hidden
#nullable disable
                            WriteLiteral("\r\n                                                    </fluent-menu-item>\r\n");
#nullable restore
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
                            WriteLiteral("                                                    <fluent-menu-item");
                            BeginWriteAttribute("class", " class=\"", 7055, "\"", 7150, 3);
                            WriteAttributeValue("", 7063, "item-detail__detail__tabs__tab_href", 7063, 35, true);
#nullable restore
                            WriteAttributeValue(" ", 7098, activek, 7099, 12, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue(" ", 7111, "item-detail__detail__tabs__tab_submenu", 7112, 39, true);
                            EndWriteAttribute();
                            BeginWriteAttribute("tab-name", " tab-name=\"", 7151, "\"", 7171, 1);
#nullable restore
                            WriteAttributeValue("", 7162, tab.Name, 7162, 9, false);

#line default
#line hidden
#nullable disable
                            EndWriteAttribute();
                            WriteLiteral(" data-tabMode=\"");
#nullable restore
                            Write(item.TabMode);

#line default
#line hidden
#nullable disable
                            WriteLiteral("\">\r\n                                                        <div");
                            BeginWriteAttribute("class", " class=\"", 7264, "\"", 7300, 2);
#nullable restore
                            WriteAttributeValue("", 7272, iconc, 7272, 13, false);

#line default
#line hidden
#nullable disable
                            WriteAttributeValue(" ", 7285, "tab-check-icon", 7286, 15, true);
                            EndWriteAttribute();
                            WriteLiteral("></div>");
#nullable restore
                            Write(item.DisplayName);

#line default
#line hidden
#nullable disable
                            WriteLiteral("\r\n                                                    </fluent-menu-item>\r\n");
#nullable restore
                                    }
                                }

#line default
#line hidden
#nullable disable
#nullable restore
                                break;

#line default
#line hidden
#nullable disable
#nullable restore
                            case TabType.Divider:

#line default
#line hidden
#nullable disable
                        WriteLiteral("                                            <fluent-divider");
                        BeginWriteAttribute("class", " class=\"", 7750, "\"", 7780, 2);
                        WriteAttributeValue("", 7758, "divider", 7758, 7, true);
#nullable restore
                        WriteAttributeValue(" ", 7765, item.TabClass, 7766, 14, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral("></fluent-divider>\r\n");
#nullable restore
                                break;

#line default
#line hidden
#nullable disable
#nullable restore
                            case TabType.Function:
                                bool hasIcon = !string.IsNullOrEmpty(item.IconName);

#line default
#line hidden
#nullable disable

                        WriteLiteral("                                            <fluent-menu-item");
                        BeginWriteAttribute("class", " class=\"", 8156, "\"", 8239, 3);
                        WriteAttributeValue("", 8164, "context-menu-group-command", 8164, 26, true);
#nullable restore
                        WriteAttributeValue(" ", 8190, item.TabClass, 8191, 14, false);

#line default
#line hidden
#nullable disable
#nullable restore
                        WriteAttributeValue(" ", 8205, hasIcon ? "icon-fillable" : "", 8206, 33, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        BeginWriteAttribute("iconName", " iconName=\"", 8240, "\"", 8265, 1);
#nullable restore
                        WriteAttributeValue("", 8251, item.IconName, 8251, 14, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        BeginWriteAttribute("onclick", " onclick=\"", 8266, "\"", 8289, 1);
#nullable restore
                        WriteAttributeValue("", 8276, item.OnClick, 8276, 13, false);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                                <span class=\"menu-item-text\">");
#nullable restore
                        Write(item.DisplayName);

#line default
#line hidden
#nullable disable
                        WriteLiteral("</span>\r\n                                            </fluent-menu-item>\r\n");
#nullable restore
                                break;

#line default
#line hidden
#nullable disable
                        }
                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                        </fluent-menu-list>\r\n                    </fluent-menu>\r\n                </fluent-tab>\r\n");
#nullable restore
                }
#line default
#line hidden
#nullable disable
#nullable restore
            }

#line default
#line hidden
#nullable disable
        }
        #nullable disable
    }
}
#pragma warning restore 1591
