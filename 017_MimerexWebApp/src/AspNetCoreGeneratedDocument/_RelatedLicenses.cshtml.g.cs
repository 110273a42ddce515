#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_SoftwareLicense_Detail__RelatedLicenses), @"mvc.1.0.view", @"/Views/AM/SoftwareLicense/Detail/_RelatedLicenses.cshtml")]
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
    internal sealed class Views_AM_SoftwareLicense_Detail__RelatedLicenses : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseRelatedLicensesTabModel>
    #nullable disable
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (2,1)-(2,73) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
Write(Html.DisplayFor(m => m.Grid, "Grid", new { CompactMode = true, Cached = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<script language=""javascript"">
    var gridS;

    function SoftwareLicenseRelatedLicensesTabDetailHelper() {
        this.gridSelector = '#' + escapeJQuerySelector('");
#nullable restore
#line (9,56)-(9,77) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
                                                Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
#nullable restore
#line (10,64)-(10,93) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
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
                var selectedJson = {
                    Short: true,
                    SoftwareLicenseId: ");
#nullable restore
#line (19,38)-(19,85) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
                                 Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(",\r\n                    SelectedCount: selectedRows.length,\r\n                    CanModify: \'");
#nullable restore
#line (21,32)-(21,52) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
                           Write(Model.CanModify);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    IsNewPage: !context.detailVisible
                };
                return { type: 2028, param1: JSON.stringify(selectedJson), param2: null };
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
            self.editRelation();
        });
    };

    SoftwareLicenseRelatedLicensesTabDetailHelper.prototype = {
        refreshGrid: function () {
            var self = this;
            if (self.gridS == null) {
                location.reload();
            } else {
                self.gridS.$grid.alvaogrid('refresh');
            }
        },
        newRelation: f");
            WriteLiteral("unction () {\r\n            ShowModalWindow(CreateUrl(AppBase + \'SoftwareLicense/EditRelation\'), { licenseId: ");
#nullable restore
#line (52,89)-(52,136) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
                                                                                          Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(" });\r\n        },\r\n        editRelation: function () {\r\n            if (this.selectedId)\r\n                ShowModalWindow(CreateUrl(AppBase + \'SoftwareLicense/EditRelation\'), { licenseId: ");
#nullable restore
#line (55,101)-(55,148) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
                                                                                                     Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(", relationId: this.selectedId });\r\n        },\r\n        removeRelation: function () {\r\n            var self = this;\r\n            ShowModalDialog([\r\n                    DialogButtonFactory.Destructive(),\r\n                    DialogButtonFactory.CancelDestructive()\r\n                ], Localization.AreYouSureYouWantToDeleteAllSelectedItems, Localization.Warning, function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(CreateUrl(AppBase + \'SoftwareLicense/RemoveRelation\'), { licenseId: ");
#nullable restore
#line (63,149)-(63,196) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_RelatedLicenses.cshtml"
                                                                                                                                             Write(Model.SoftwareLicenseDetail.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(", relationIds: self.gridS.GetSelectedProperties(\"id\") }, function () {\r\n                        self.gridS.$grid.alvaogrid(\'refresh\');\r\n                    });\r\n                }\r\n            });\r\n        }\r\n    }\r\n\r\n    var tabDetailHelper;\r\n\r\n    if (\"undefined\" === typeof $) {\r\n        window.onload = function () {\r\n            tabDetailHelper = new SoftwareLicenseRelatedLicensesTabDetailHelper();\r\n        };\r\n    } else {\r\n        tabDetailHelper = new SoftwareLicenseRelatedLicensesTabDetailHelper();\r\n    }\r\n</script>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseRelatedLicensesTabModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
