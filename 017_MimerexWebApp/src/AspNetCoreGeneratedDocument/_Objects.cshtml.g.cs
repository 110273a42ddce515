#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Product_Detail__Objects), @"mvc.1.0.view", @"/Views/AM/Product/Detail/_Objects.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    using System.Data.Common;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    
    #line default
    #line hidden
    #line 2 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    
    #line default
    #line hidden
    #line 3 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    using static Mimerex.WebApp.Resources.Localization;
    
    #line default
    #line hidden
    #line 4 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 5 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    
    #line default
    #line hidden
    #line 6 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    using Mimerex.WebApp.Models.Database;
    
    #line default
    #line hidden
    #line 7 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    
    #line default
    #line hidden
    #line 8 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
    
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"51160e61dc1d031b556a396f23bafbc09a024d6beb9fcb056414c34a1d0b2b62", @"/Views/AM/Product/Detail/_Objects.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Product/Detail/_Objects.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_AM_Product_Detail__Objects : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Product.ProductObjectsTabModel>
    #nullable disable
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            Write(
#nullable restore
#line 10 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                Html.DisplayFor(m => m.Grid, "Grid", new { ShowDates = true, EnableRowContextMenu = true })
                                   
#line default
#line hidden
#nullable disable
                );
            WriteLiteral(@"

<script language=""javascript"">
       var gridS;

    function ProductObjectTabDetailHelper() {
        this.gridSelector = '#'+escapeJQuerySelector('");
#nullable restore
#line 17 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                                             Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
#nullable restore
#line 18 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                                                           Write(Model.Grid.SafeNameForId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"_compact_table_body'));
        gridS = this.gridS;
        var self = this;

        this.commandHandlerDetail = new MimerexCommandHandler({
            $grid: self.gridS.$grid,
            $tiles: self.gridS.$tiles,
            isDetail: true,
            getCommandType: function (selectedRows, context) {
                var selectedJson = {
                    AssignLicense: getAssignLicenseIds(self.gridS).computerIds.length > 0,
                    UnassignLicense: getUnassignLicenseIds(self.gridS).computerIds.length === 1,
                    SelectedId: (");
#nullable restore
#line 30 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                            Write(Model.ProductId);

#line default
#line hidden
#nullable disable
            WriteLiteral("),\r\n                    CanModify: ");
#nullable restore
#line 31 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                           Write(Model.CanModify.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                    ShowDelete: ");
#nullable restore
#line 32 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                           Write((!Model.IsCertifiedByMIMEREX).ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                    SelectedCount: ");
#nullable restore
#line 33 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Objects.cshtml"
                              Write(Model.ProductId == 0 ? 2 : 1);

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                    Short: selectedRows.length > 0\r\n                };\r\n                return { type: 2025, param1: JSON.stringify(selectedJson), param2: null };\r\n            }\r\n        });\r\n    };\r\n\r\n    ProductObjectTabDetailHelper.prototype = {\r\n        refreshGrid: function () {\r\n            var self = this;\r\n            if (self.gridS == null) {\r\n                location.reload();\r\n            } else {\r\n                self.gridS.$grid.alvaogrid(\'refresh\');\r\n            }\r\n        },\r\n        assignLicense: function () {\r\n\t\t\tlet self = this;\r\n\r\n            let form = getFormTemplate(CreateUrl(AppBase + \'Object/AssignLicense\'));\r\n\r\n            let ids = getAssignLicenseIds(self.gridS);\r\n            if (ids.computerIds.length > 0) {\r\n                form = addParameterToForm(form, \"objectIds\", ids.computerIds);\r\n                if (ids.computerIds.length === 1)\r\n                    form = addParameterToForm(form, \"productIds\", ids.productIds);\r\n                openPopupWithPost(form);\r\n            }\r\n ");
            WriteLiteral(@"           return false;
        },
        unassignLicense: function () {
            let self = this;
            ShowModalDialog([
                    DialogButtonFactory.Destructive({ text: Localization.Unassign }),
                    DialogButtonFactory.CancelDestructive()
                ], Localization.AreYouSureYouWantRemoveLicenseAssignment, Localization.Warning, function (result) {
                if (result === DialogButtons.Destructive) {
                    let ids = getUnassignLicenseIds(self.gridS);
                    $.post(CreateUrl(AppBase + 'Object/UnassignLicense'), { productIds: ids.productIds, licItemIds: ids.licItemIds, computerId: ids.computerIds[0] }, function (data) {
                        self.refreshGrid();
                    });
                }
            });
        }
    }

    var tabDetailHelper;

    if (""undefined"" === typeof $) {
        window.onload = function () {
            tabDetailHelper = new ProductObjectTabDetailHelper();
        };
");
            WriteLiteral("    } else {\r\n        tabDetailHelper = new ProductObjectTabDetailHelper();\r\n    }\r\n</script>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.Product.ProductObjectsTabModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
