#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_SoftwareLicense_Detail__Products), @"mvc.1.0.view", @"/Views/AM/SoftwareLicense/Detail/_Products.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Mimerex.Apps;
    using Mimerex.Context;
    using Mimerex.WebApp.TagHelpers;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Identity;
    using Microsoft.AspNetCore.Localization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Infrastructure;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    #nullable restore
    #line (1,2)-(5,1) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,54) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,31) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,62) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,32) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,32) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (12,2)-(12,32) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,34) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views_AM_SoftwareLicense_Detail__Products : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseProductsTabModel>
    #nullable disable
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (2,1)-(2,73) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
Write(Html.DisplayFor(m => m.Grid, "Grid", new { CompactMode = true, Cached = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<script language=""javascript"">
    var gridS;

    function SoftwareLicenseProductsTabDetailHelper() {
        this.gridSelector = '#' + escapeJQuerySelector('");
#nullable restore
#line (9,56)-(9,77) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                                                Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
#nullable restore
#line (10,64)-(10,93) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                                                             Write(Model.Grid.SafeNameForId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"_compact_table_body'));
        this.selectedId = null;
        gridS = this.gridS;
        var self = this;

        this.commandHandlerDetail = new MimerexCommandHandler({
            $grid: self.gridS.$grid,
            isDetail: true,
            getCommandType: function (selectedRows, context) {
                var canDelete = selectedRows.length > 1 || (selectedRows.length == 1 && selectedRows[0].rowData.PrimaryProduct == 0);
                var selectedJson = {
                    Short: true,
                    SoftwareLicenseId: ");
#nullable restore
#line (20,38)-(20,85) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                                 Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                    SelectedCount: selectedRows.length,\r\n                    CanModify: \'");
#nullable restore
#line (22,32)-(22,52) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                           Write(Model.CanModify);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    CanDelete: canDelete,
                    IsNewPage: !context.detailVisible
                };
                return { type: 2020, param1: JSON.stringify(selectedJson), param2: null };
            }
        });

        self.gridS.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
            self.selectedId = key;
        });

        self.gridS.$grid.on('unhighlight', function () {
            self.selectedId = null;
        });

        self.gridS.$grid.on('unhighlightMultiSelect', function () {
            self.selectedId = null;
        });

        self.gridS.$grid.on('dblclickRow', function (e, key, data) {
            self.editProduct();
        });
    };

    SoftwareLicenseProductsTabDetailHelper.prototype = {
        refreshGrid: function () {
            var self = this;
            if (self.gridS == null) {
                location.reload();
            } else {
                self.gridS.$grid.alvaogrid('refresh');
            }
        },
        addProduct: function () {
            ShowModalWindow(CreateUrl(AppBase + 'SoftwareLicense/AddProducts'), { licenseId: ");
#nullable restore
#line (54,95)-(54,142) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                                                                                              Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(" });\r\n        },\r\n        editProduct: function () {\r\n            if (this.selectedId)\r\n                ShowModalWindow(CreateUrl(AppBase + \'SoftwareLicense/EditProduct\'), { licenseId: ");
#nullable restore
#line (57,107)-(57,154) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                                                                                                 Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(", productId: this.selectedId });\r\n        },\r\n        removeProduct: function () {\r\n            var self = this;\r\n            ShowModalDialog([\r\n                    DialogButtonFactory.Destructive({ text: Localization.Remove2 }),\r\n                    DialogButtonFactory.CancelDestructive()\r\n                ], Localization.WarningRemoveSelectedItems, Localization.Warning, function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(CreateUrl(AppBase + \'SoftwareLicense/RemoveProducts\'), { licenseId: ");
#nullable restore
#line (65,158)-(65,205) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Products.cshtml"
                                                                                                                                               Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(", productIds: self.gridS.GetSelectedProperties(\"ProductId\") }, function () {\r\n                        self.gridS.$grid.alvaogrid(\'refresh\');\r\n                    });\r\n                }\r\n            });\r\n        }\r\n    }\r\n\r\n    var tabDetailHelper;\r\n\r\n    if (\"undefined\" === typeof $) {\r\n        window.onload = function () {\r\n            tabDetailHelper = new SoftwareLicenseProductsTabDetailHelper();\r\n        };\r\n    } else {\r\n        tabDetailHelper = new SoftwareLicenseProductsTabDetailHelper();\r\n    }\r\n</script>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseProductsTabModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
