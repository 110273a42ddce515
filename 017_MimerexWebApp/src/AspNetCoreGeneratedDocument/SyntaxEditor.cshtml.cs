/*
 * Writes a fixed block of markup for a syntax editor: a loader container followed by a wrapper
 * holding the editor element and an empty panel. No model, ViewData or helper is read, so every
 * render produces identical output.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_EditorTemplates_SyntaxEditor), @"mvc.1.0.view", @"/Views/Shared/EditorTemplates/SyntaxEditor.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    using Mimerex.WebApp.Controllers;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Models.Metadata;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.API.Common;

    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"71f1c4bddda34653122022a5dffb525c9673a5e811aab2ca4105d9cf9bee32b8", @"/Views/Shared/EditorTemplates/SyntaxEditor.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/EditorTemplates/SyntaxEditor.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_EditorTemplates_SyntaxEditor : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup as one literal. The id "syntax-editor" is fixed rather than taken from
        /// the field prefix, so each use of the template on a page emits the same id.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
    WriteLiteral("<div class=\"show-all-loader\">\r\n    <div class=\"loader\"></div>\r\n</div>\r\n<div class=\"syntax-editor-wrapper\">\r\n    <div id=\"syntax-editor\" class=\"syntax-editor\"></div>\r\n    <div class=\"syntax-editor-panel\">\r\n    </div>\r\n</div>\r\n\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Set through RazorInject before ExecuteAsync runs, like the other injected helpers below.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
