#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_SoftwareLicense_Detail__Log), @"mvc.1.0.view", @"/Views/AM/SoftwareLicense/Detail/_Log.cshtml")]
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
    internal sealed class Views_AM_SoftwareLicense_Detail__Log : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseLogTabModel>
    #nullable disable
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (2,1)-(2,59) "D:\VisualStudioProjects\!v32\Source\Mimerex.WebApp\Views\AM\SoftwareLicense\Detail\_Log.cshtml"
Write(Html.DisplayFor(m => m.Grid, "Grid", new { CompactMode = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.AM.SoftwareLicenses.SoftwareLicenseLogTabModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
