/*
 * Renders the object rules tab of an object detail view. The model's Grid is shown through the
 * "Grid" display template in embedded mode, and a script is then written that defines a
 * TabDetailHelper constructor. That constructor finds the grid by an id built from Grid.SafeName,
 * wraps it in GridSettings, and keeps the data of the highlighted row in `selected`. The field is
 * set on the grid's highlight event and cleared on unhighlight and on multi-select unhighlight.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail__ObjectRules), @"mvc.1.0.view", @"/Views/AM/Object/Detail/_ObjectRules.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Dynamic;
    using System.Linq.Expressions;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using BundlerMinifier.TagHelpers;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ApiExplorer;
    using Microsoft.AspNetCore.Mvc.Diagnostics;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.Routing;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.Primitives;

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"f07e93c30af36b84f145e0ef6947f077fa5e734ef7a4feaeb52f93bcef88d809", @"/Views/AM/Object/Detail/_ObjectRules.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AM/Object/Detail/_ObjectRules.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_AM_Object_Detail__ObjectRules : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.ObjectDetailObjectRulesTabViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Model and Model.Grid are used without null checks, so both must be set before the view
        /// runs.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (1,2)-(5,6) "/Views/AM/Object/Detail/_ObjectRules.cshtml"
WriteLiteral("\r\n");
#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#line 5 "/Views/AM/Object/Detail/_ObjectRules.cshtml"
// The anonymous object becomes extra view data for the "Grid" template, with embeddedMode and
// returnUrl both set to true.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { embeddedMode = true, returnUrl = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n<script language=\"javascript\">\r\n    function TabDetailHelper() {\r\n        this.selected = null;\r\n        this.gridSelector = \'#\' + escapeJQuerySelector(\'");
#line 10 "/Views/AM/Object/Detail/_ObjectRules.cshtml"
                                                  // SafeName is HTML-encoded by Write and placed
                                                  // inside a JavaScript string. In the browser,
                                                  // escapeJQuerySelector escapes it and '#' is put in
                                                  // front, so the id still matches when it holds
                                                  // selector characters.
                                                  Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            // Highlight replaces `selected` only when the row data differs. All three unhighlight
            // paths reset it to null, so after any of them no row counts as selected.
            WriteLiteral(@"');
        this.gridSettings = new GridSettings($(this.gridSelector));
        var self = this;
        this.gridSettings.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
            if (self.selected != data) {
                self.selected = data;
            }

        });
        this.gridSettings.$grid.on('unhighlight', function () {
            self.selected = null;
        });
        this.gridSettings.$grid.on('unhighlightMultiSelect', function () {
            self.selected = null;
        });
    };
</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The RazorInject properties are filled in before ExecuteAsync runs; of these, only Html
        /// is used here, to display the grid.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.ObjectDetailObjectRulesTabViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
