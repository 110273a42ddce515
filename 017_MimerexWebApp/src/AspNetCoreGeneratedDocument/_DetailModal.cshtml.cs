/*
 * Renders the content of a modal dialog that shows one tSla's detail description. A header partial
 * receives a title built from the localized SLA label and the SLA's localized name, passed in a
 * copied ViewData so the added entry stays local. The description then goes through
 * StringLib.HtmlEncode2 and is written as raw markup, followed by a Close button that calls
 * closeModalDialog in the browser.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Sla__DetailModal), @"mvc.1.0.view", @"/Views/Sla/_DetailModal.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Mimerex.Global;
    using Mimerex.WebApp.Resources;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    internal sealed class Views_Sla__DetailModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Database.tSla>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // The title has the form "<SLA label>: <LocalizedSla>", e.g. "<SLA label>: Gold" when
            // LocalizedSla is "Gold".
            var headerViewData = new ViewDataDictionary(ViewData) { { "modalTitle", Localization.SLA + ": " + Model.LocalizedSla } };
            Write(await Html.PartialAsync("_ModalHeader", Model, headerViewData));
            WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n    <p>\r\n");
            // WriteLiteral adds no encoding, so the markup returned by HtmlEncode2 is placed in
            // the page exactly as returned.
            WriteLiteral(StringLib.HtmlEncode2(Model.DetailDescription, true));
            // The button sits in the dialog's "action" slot and closes the dialog containing it.
            WriteLiteral("    </p>\r\n</div>\r\n\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
            Write(Localization.Close);
            WriteLiteral("</fluent-button>\r\n");
        }

        /// <summary>
        /// These properties are set through [RazorInject] before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Database.tSla> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
