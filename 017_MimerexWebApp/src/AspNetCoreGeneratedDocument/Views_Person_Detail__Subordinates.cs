/*
 * Renders a person's subordinates tab as a grid, followed by a script that makes its rows open the
 * matching person. The grid is drawn through the Grid display template with indexPagination and
 * useChildParameters switched on. The script wraps the grid element, found by its SafeName, in a
 * GridSettings object. On a highlight event it opens the highlighted person's detail page in a new
 * tab behind a loading shimmer. Init runs at once when jQuery is defined, and otherwise waits for
 * window.onload.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Person_Detail__Subordinates), @"mvc.1.0.view", @"/Views/Person/Detail/_Subordinates.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Net.Http;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    #nullable restore
    #line (1,2)-(1,29) 2 "Views/_ViewImports.cshtml"
using Mimerex.WebApp;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (2,2)-(2,31) 3 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (3,2)-(3,43) 4 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (4,2)-(4,43) 5 "Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Persons;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (5,2)-(5,46) 6 "Views/_ViewImports.cshtml"
using Mimerex.WebApp.Models.Database;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (6,2)-(6,37) 7 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (7,2)-(7,34) 8 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (8,2)-(8,31) 9 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (9,2)-(9,31) 10 "Views/_ViewImports.cshtml"
using System.ComponentModel;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (10,2)-(10,44) 11 "Views/_ViewImports.cshtml"

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (11,2)-(11,34) 12 "Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
    #nullable disable
    #nullable restore
    #line (12,2)-(12,39) 13 "Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
    #nullable disable
    #nullable restore
    /// <summary>
    /// The page's Model is a PersonSubordinatesTabModel, and this view reads only its Grid.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"b40e786abc45483396a53d1dd7f03044dd491520c01e6656adaf17d2a4aa19e3", @"/Views/Person/Detail/_Subordinates.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Person/Detail/_Subordinates.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Person_Detail__Subordinates : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.PersonSubordinatesTabModel>
    {
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Properties marked RazorInject are assigned by the view activator before ExecuteAsync
        /// runs. This view uses only Html.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        #pragma warning restore 0169
        #pragma warning disable 0169
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.PersonSubordinatesTabModel> Html { get; private set; }
        #pragma warning restore 0169
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Writes the grid first and the script after it, so the grid element already exists when
        /// Init runs right away.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (2,2)-(2,80) 1031 "/Views/Person/Detail/_Subordinates.cshtml"
// Two options travel as additional view data to the Grid template: indexPagination and
// useChildParameters.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { indexPagination = true, useChildParameters = true }));

#line default
#line hidden
#nullable disable

            // gridS is a global variable, so the highlight handler and any other page script share
            // one GridSettings instance.
            WriteLiteral(@"

<script language=""javascript"">
    var gridS;
    function Init()
    {
        gridS = new GridSettings($('#");
#nullable restore
#line (10,38)-(10,60) 512 "/Views/Person/Detail/_Subordinates.cshtml"
     // SafeName is HTML-encoded and placed after '#', so the jQuery selector targets the element
     // whose id equals SafeName.
     Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            // The highlight handler uses the row key as the Id in the Person/Detail URL. It opens
            // a blank window synchronously, during the event, and hands that window and the URL to
            // loadingShimmer, which loads the page into it. When $ is undefined, Init is deferred
            // by assigning window.onload.
            WriteLiteral(@"'));

        gridS.$grid.on('highlight', function (e, key, data, checkBoxUsed, doNotHighlight) {
            var shimmerOptions = {
                win: window.open("""", '_blank'),
                url: CreateUrl(AppBase + 'Person/Detail', { Id: key }, false),
                isPopup: false
            }
            loadingShimmer(null, shimmerOptions);
        });
    }

    if (""undefined"" === typeof $) {
        window.onload = function () {
            Init();
        };
    } else {
        Init();
    }


</script>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
