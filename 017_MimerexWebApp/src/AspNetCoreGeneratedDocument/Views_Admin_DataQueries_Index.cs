/*
 * Renders the admin data queries list inside the admin layout. It sets the page title and layout,
 * writes an antiforgery token and the model's grid through the "Grid" display template, and adds a
 * hidden file input limited to .xml. Its scripts section wires client behaviour to that grid by
 * its SafeName: a DataQueriesHelper, GridSettings on the grid element, and two functions. Those
 * functions create an example query on the server and then highlight the new row after a grid
 * refresh.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_DataQueries_Index), @"mvc.1.0.view", @"/Views/Admin/DataQueries/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Mimerex.API.Common;
    using Resources = Mimerex.WebApp.Resources;

    #nullable restore
    #line 5 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
    using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 8 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
    using Mimerex.WebApp.ViewModels.Admin;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line 11 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
    using Mimerex.WebApp.Models.Admin.DataQueries;

#line default
#line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"9c6b46133a47da6e0544c4e518b75477b10bee0b36b4bdb80055471f450071bb", @"/Views/Admin/DataQueries/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/DataQueries/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_DataQueries_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.DataQueriesViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Setting Layout makes this page's output the body of _LayoutAdmin, and the "scripts"
        /// section is handed to that layout rather than written in place.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
  
    ViewBag.Title = Resources.Localization.DataQueries;
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 7 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
Write(Html.AntiForgeryToken());

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 8 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
// The anonymous object passes showSearch and disableResetButton to the Grid template as additional
// view data.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { showSearch = true , disableResetButton = true }));

#line default
#line hidden
#nullable disable
            // The file input sits inside a div with class hidden, and its accept filter makes the
            // browser's picker offer .xml files.
            WriteLiteral("\r\n\r\n<div class=\"hidden\">\r\n    <input id=\"file\" type=\"file\" accept=\".xml\" name=\"file\">\r\n</div>\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral(@"
    <script language=""javascript"">
        var gridHelper = new DataQueriesHelper('");
#nullable restore
#line 16 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
                                         // SafeName is written inside a single-quoted script
                                         // string here and, below, in a jQuery id selector, so
                                         // both refer to the grid rendered above.
                                         Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("\', null, ");
#nullable restore
#line 16 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
                                                                      // The third argument is true when
                                                                      // DbProperty.SaaS_HideSettings is set or the current
                                                                      // person is not an admin. ToString gives "True" or
                                                                      // "False", and ToLower makes it a JavaScript
                                                                      // literal; for example, an admin with the flag off
                                                                      // yields false.
                                                                      Write((DbProperty.SaaS_HideSettings || !PersonPrincipal.CurrentPerson.IsAdmin()).ToString().ToLower());

#line default
#line hidden
#nullable disable
                WriteLiteral(@");

        var gridSettings = new GridSettings($('#");
#nullable restore
#line 18 "E:\a\1\s\mimerex-web-ui\WebApp\Views\Admin\DataQueries\Index.cshtml"
                                        Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                // The gridLoadCompleted handler is attached with one before refresh is called, so
                // it fires once, after the reload, and highlights the id in the refreshed rows.
                // createExample hides the loader when the post returns and selects the new row
                // only when the reply reports success.
                WriteLiteral(@"'));

        function dataQuerySelectRow(id) {
            gridSettings.$grid.one('gridLoadCompleted', function () {
                gridSettings.$grid.alvaogrid('highlightForceOpenDetail', id);
            });
            gridSettings.$grid.alvaogrid('refresh');
        }

        function createExample(exampleName) {
            displayLoader(true);
            $.post(CreateUrl(AppBase + 'DataQuery/Create'), { example: exampleName }, function (returnedData) {
                displayLoader(false);
                if (returnedData.success) {
                    dataQuerySelectRow(returnedData.id);
                }
            });
        };
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = null!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.DataQueriesViewModel> Html { get; private set; } = null!;
    }
}
#pragma warning restore 1591
