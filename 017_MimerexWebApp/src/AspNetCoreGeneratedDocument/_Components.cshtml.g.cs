#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Product_Detail__Components), @"mvc.1.0.view", @"/Views/AM/Product/Detail/_Components.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    using System.Data.Common;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    
    #line default
    #line hidden
    #line 1 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    
    #line default
    #line hidden
    #line 2 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    
    #line default
    #line hidden
    #line 3 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    using static Mimerex.WebApp.Resources.Localization;
    
    #line default
    #line hidden
    #line 4 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    using Mimerex.WebApp.Models.AM.Product;
    
    #line default
    #line hidden
    #line 5 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    
    #line default
    #line hidden
    #line 6 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    using Mimerex.WebApp.Models.Database;
    
    #line default
    #line hidden
    #line 7 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    
    #line default
    #line hidden
    #line 8 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
    
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"6952a545b12a8817ea22112c896a7b42e90f55b0bb45e86085b7b3b3ea63d162", @"/Views/AM/Product/Detail/_Components.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Product/Detail/_Components.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_AM_Product_Detail__Components : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Product.ProductComponentsTabModel>
    #nullable disable
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            Write(
#nullable restore
#line 10 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                Html.DisplayFor(m => m.Grid, "Grid", new { ShowDates = true, EnableRowContextMenu = true })
                                   
#line default
#line hidden
#nullable disable
                );
            WriteLiteral(@"

<script language=""javascript"">
       var gridS;

    function ProductComponentsTabDetailHelper() {
        this.gridSelector = '#'+escapeJQuerySelector('");
#nullable restore
#line 17 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                                             Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
#nullable restore
#line 18 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                                                           Write(Model.Grid.SafeNameForId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"_compact_table_body'));
        gridS = this.gridS;
        var self = this;
        self.gridS.$grid.on('unhighlight', function () {
            self.callCommands();
        });
        self.gridS.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
            self.callCommands();
        });
        self.gridS.$grid.on('unhighlightMultiSelect', function (e, key, data, checkBoxUsed) {
            self.callCommands();
        });
    };

    ProductComponentsTabDetailHelper.prototype = {
        callCommands: function () {
            var selectedRows = this.gridS.selectedRows();

            var selectedJson = {
                SelectedId: (");
#nullable restore
#line 33 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                        Write(Model.ProductId);

#line default
#line hidden
#nullable disable
            WriteLiteral("),\r\n                CanModify: ");
#nullable restore
#line 34 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                       Write(Model.CanModify.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                AnySelection: selectedRows.length > 0,\r\n                IsCertifiedByMIMEREX: ");
#nullable restore
#line 36 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                               Write(Model.IsCertifiedByMIMEREX.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                ShowDelete: ");
#nullable restore
#line 37 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                      Write((!Model.IsCertifiedByMIMEREX).ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(@",
                SelectedCount: 1,
				Short: true
            }

            getNewCommandsForDetail(2027, JSON.stringify(selectedJson), null, this.gridS.$grid);
        },
        addComponent: function () {
            ShowModalWindow(CreateUrl(AppBase + 'Product/AddComponent'), { productId: ");
#nullable restore
#line 45 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                                                                                     Write(Model.ProductId);

#line default
#line hidden
#nullable disable
            WriteLiteral(" });\r\n        },\r\n        removeComponent: function () {\r\n            let self = this;\r\n            ShowModalDialog([\r\n                        DialogButtonFactory.Destructive({ text: Localization.Remove2 }),\r\n                        DialogButtonFactory.CancelDestructive()\r\n                    ], Localization.DoYouReallyWantToRemoveAllSelectedItems, Localization.Warning, function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(CreateUrl(AppBase + \'Product/RemoveComponent\'), { productId: ");
#nullable restore
#line 53 "C:\Mimerex7\WebApp\Views\AM\Product\Detail\_Components.cshtml"
                                                                                               Write(Model.ProductId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@", componentIds: self.gridS.GetSelectedProperties(""intProductId"") }, function () {
                        self.gridS.$grid.alvaogrid('refresh');
                    });
                }
            });
        },
    }

    var tabDetailHelper;

    if (""undefined"" === typeof $) {
        window.onload = function () {
            tabDetailHelper = new ProductComponentsTabDetailHelper();
        };
    } else {
        tabDetailHelper = new ProductComponentsTabDetailHelper();
    }
</script>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.Product.ProductComponentsTabModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
