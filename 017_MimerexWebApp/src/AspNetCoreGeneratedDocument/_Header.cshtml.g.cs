#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Product_Detail__Header), @"mvc.1.0.view", @"/Views/AM/Product/Detail/_Header.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    using System.Data.Common;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    
    #line default
    #line hidden
    #line 2 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    
    #line default
    #line hidden
    #line 3 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    using static Mimerex.WebApp.Resources.Localization;
    
    #line default
    #line hidden
    #line 4 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 5 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    
    #line default
    #line hidden
    #line 6 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    using Mimerex.WebApp.Models.Database;
    
    #line default
    #line hidden
    #line 7 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    
    #line default
    #line hidden
    #line 8 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"6576f93a409a9123b3554892498e740065dfcead73aaa82eed8eee3a1fe0c002", @"/Views/AM/Product/Detail/_Header.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Product/Detail/_Header.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_AM_Product_Detail__Header : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Product.ProductDetailHeaderModel>
    #nullable disable
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", (object)"item-detail__detail_info__text", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private string __tagHelperStringValueBuffer = null;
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
            WriteLiteral("\r\n<div class=\"product-detail-header\">\r\n");
#nullable restore
#line 10 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
     if (Model.SelectedCount == 1)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"product-detail-header__icon\">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 296, "\"", 342, 2);
            WriteAttributeValue("", 304, "icon-ic_fluent_", 304, 15, true);
#nullable restore
#line 13 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
WriteAttributeValue("", 319, "apps_20_regular", 319, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n        </div>\r\n        <div class=\"product-detail-header__info\">\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "6576f93a409a9123b3554892498e740065dfcead73aaa82eed8eee3a1fe0c0025446", async() => {
#nullable restore
#line 15 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                       Write(Model.Name);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 15 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                               __Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 16 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
             if (!Model.Valid)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span class=\"product-detail-header__info__invalid\">\r\n                    <span class=\"icon-ic_fluent_dismiss_circle_20_regular fabric-icon__red\"></span><span>");
#nullable restore
#line 18 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                                                                   Write(Mimerex.WebApp.Resources.Localization.InvalidProduct);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                </span>\r\n");
#nullable restore
#line 20 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <span class=\"product-detail-header__info__description\">\r\n                <span>");
#nullable restore
#line 22 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                 Write(Mimerex.WebApp.Resources.Localization.Audit);

#line default
#line hidden
#nullable disable
            WriteLiteral(": ");
#nullable restore
#line 22 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                 Write(Model.Audit);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                <span>");
#nullable restore
#line 23 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                 Write(Mimerex.WebApp.Resources.Localization.State);

#line default
#line hidden
#nullable disable
            WriteLiteral(": ");
#nullable restore
#line 23 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                Write(Model.Status);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                <span>");
#nullable restore
#line 24 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                 Write(Mimerex.WebApp.Resources.Localization.Vendor);

#line default
#line hidden
#nullable disable
            WriteLiteral(": ");
#nullable restore
#line 24 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                 Write(Model.Publisher);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            </span>\r\n        </div>\r\n");
#nullable restore
#line 27 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"product-detail-header__info\">\r\n            <span class=\"product-detail-header__info__name\"");
            BeginWriteAttribute("title", " title=\"", 1265, "\"", 1298, 1);
#nullable restore
#line 30 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
WriteAttributeValue("", 1273, Model.MultiselectTooltip, 1273, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 30 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                                                               Write(string.Format(Mimerex.WebApp.Resources.Localization.NumberProductsSelected, Model.SelectedCount));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n        </div>\r\n");
#nullable restore
#line 32 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
            Write(
#nullable restore
#line 33 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
       Html.HiddenFor(m => m.ProductId)

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n</div>\r\n\r\n");
#nullable restore
#line 36 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
 if (Model.StatusId == 1 && Mimerex.API.Common.DbProperty.NonClasProdStateWarn)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <fluent-message-bar intent=\"warning\">\r\n        <div slot=\"icon\" class=\"fluent-message-bar__icon--warning\">\r\n            <div");
            BeginWriteAttribute("class", " class=\"", 1665, "\"", 1712, 2);
            WriteAttributeValue("", 1673, "icon-ic_fluent_", 1673, 15, true);
#nullable restore
#line 40 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
WriteAttributeValue("", 1688, "important_20_filled", 1688, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n        </div>\r\n        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "6576f93a409a9123b3554892498e740065dfcead73aaa82eed8eee3a1fe0c00212233", async() => {
#nullable restore
#line 41 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                       Write(Mimerex.WebApp.Resources.Localization.ProductStatusIsUnclassified);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 41 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                                                  __Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.normal;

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
            WriteLiteral("\r\n    </fluent-message-bar>\r\n");
#nullable restore
#line 44 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<script language=""javascript"">
    var waitForJQuery = setInterval(function () {
        if (""undefined"" !== typeof $) {
            if (window.softwareHelper === undefined) {
                window.softwareHelper = new SoftwareHelper(null, true, '");
#nullable restore
#line 50 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                 Write(Model.ProductId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\', ");
#nullable restore
#line 50 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Header.cshtml"
                                                                                       Write(Model.CanModify.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(");\r\n            }\r\n            clearInterval(waitForJQuery);\r\n        }\r\n    }, 10);\r\n</script>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.Product.ProductDetailHeaderModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
