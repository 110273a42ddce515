/*
 * Renders the dialog body for choosing a section's default ticket template from a
 * SectionEditModel. ExecuteAsync first renders the _ModalHeader partial through the partial tag
 * helper, giving it a copy of the view data that adds a localized title. It then writes the
 * validation summary and a single-choice autocomplete editor for DefaultTicketTemplateId. The
 * Select button's inline script reads that editor's value, passes it to the formEditor jQuery
 * plugin on #form-editor with the 'setDefaultTemplate' command, and closes the dialog.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_FormEditor__SetDefaultTicketTemplate), @"mvc.1.0.view", @"/Views/Admin/FormEditor/_SetDefaultTicketTemplate.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Mimerex.WebApp.Infrastructure;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"45ad1a426ec0e9ec553a48c70d0e31c0d25b44c5e6c54218a6168ce8c4a0b27c", @"/Views/Admin/FormEditor/_SetDefaultTicketTemplate.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/FormEditor/_SetDefaultTicketTemplate.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_FormEditor__SetDefaultTicketTemplate : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionEditModel>
    {
        /// <summary>
        /// Context of the partial tag helper being rendered; it is valid only between the scope
        /// manager's Begin and End calls in ExecuteAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Creates the scope manager on first use and wires it to the page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope, so tag helper content is
        /// buffered apart from the main output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Shared name="_ModalHeader" attribute. Its value selects the partial view, and the same
        /// object is registered on the context so the attribute is kept in the output.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_ModalHeader", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Opens a self-closing <partial> scope. The empty lambda means there is no child
            // content, and the string is this instance's unique id.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "45ad1a426ec0e9ec553a48c70d0e31c0d25b44c5e6c54218a6168ce8c4a0b27c4543", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The copy constructor copies every entry of this page's ViewData into a new
            // dictionary and then adds modalTitle. The header partial gets the title without the
            // page's own ViewData gaining that key.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData) {{ "modalTitle", Mimerex.WebApp.Resources.Localization.DefaultTemplate }};
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper leaves the content untouched, the child content (empty here) is
            // rendered into the output before it is written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope opened above; each Begin needs this matching End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n    ");
#nullable restore
            Write(Html.ValidationSummaryBootstrap(true));
#nullable disable
            WriteLiteral("\r\n    <div class=\"row admin-row\">\r\n        <div class=\"row admin-row form-group\">\r\n            ");
#nullable restore
            // The anonymous object becomes extra view data for the TicketTemplate editor template.
            // Limit 1 allows a single choice. The section id is passed both directly and inside
            // AdditionalFilter, so suggestions from SuggestBySection are narrowed to this section.
            // The script below reads the value as #DefaultTicketTemplateId, so the editor's input
            // must keep that id.
            Write(Html.EditorFor(m => m.DefaultTicketTemplateId, "TicketTemplate", new { @class = "form-control", @Model = Model, @Limit = 1, @Placeholder = Mimerex.WebApp.Resources.Localization.ChooseTicketTemplate, @SectionId = Model.iHdSectionId, @Autocomplete = true, @AutocompleteUrl = Url.DefaultAction("SuggestBySection", "TicketTemplate"), @AdditionalFilter = new { SectionId = Model.iHdSectionId } }));
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<fluent-button slot=\"action\" appearance=\"primary\" onclick=\"saveSelectedValue();\">");
#nullable restore
            Write(Mimerex.WebApp.Resources.Localization.Select);
#nullable disable
            WriteLiteral("</fluent-button>\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
#nullable restore
            Write(Mimerex.WebApp.Resources.Localization.Cancel);
#nullable disable
            // saveSelectedValue closes the dialog right after calling the plugin and does not wait
            // for a result. setTicketTemplate closes it only when data is not a string, and it
            // calls initComponents in both cases.
            WriteLiteral(@"</fluent-button>

<script>
     function saveSelectedValue() {
         var selected = $(""#DefaultTicketTemplateId"").val();
         $('#form-editor').formEditor(selected, 'setDefaultTemplate');
         closeModalDialog('.modal-dialog__content');

    }

    function setTicketTemplate(data, status, xhr) {
        if (typeof (data) !== 'string')
            closeModalDialog('.modal-dialog__content');
        initComponents();
    };
</script>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are set by dependency injection before the page executes; default! only
        /// satisfies nullability checks.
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
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionEditModel> Html { get; private set; } = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
