/*
 * Renders the body of a modal dialog in which a user enters a reason and/or an admin note for one
 * asset during an asset check, bound to a SetNoteForAdminModel. ExecuteAsync writes the output in
 * a fixed order: the shared modal header partial, given a title that depends on whether a note
 * already exists, then a form whose reason and note fields appear as inputs or hidden fields
 * depending on the model flags, then Save and Cancel buttons and an inline script. The script
 * never posts the form. It reads the Reason and Note field values, updates the grid row icons and
 * passes the values to page-level functions. A flag shared between the save function and a
 * one-time close handler decides how the row's checkbox selection is reset when the dialog closes.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AssetCheck__Note), @"mvc.1.0.view", @"/Views/AssetCheck/_Note.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
    using Mimerex.API;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Microsoft.AspNetCore.Html;
    using System.Text.Encodings.Web;

    /// <summary>
    /// Records the SHA-256 checksum of each Razor source this class was built from, the view itself
    /// and the shared view imports.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"f41509b37483817865b9ef713747ecd81819a630e66d292a5125ddde7893914f", @"/Views/AssetCheck/_Note.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/AssetCheck/_Note.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_AssetCheck__Note : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SetNoteForAdminModel>
    {
        /// <summary>
        /// Partial name handed to the PartialTagHelper as its Name, so the header markup comes from
        /// the _ModalHeader view.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_ModalHeader", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Form id; the inline script binds its Enter-key handler to this id.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("assetNoteForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Plain HTML class attribute added to the form element unchanged, not interpreted by any
        /// tag helper.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("js-allow-double-submission"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs every tag helper attached to the current execution context; reused for the partial
        /// and the form elements.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily on first access with the writing-scope callbacks, so a tag helper's body
        /// content is buffered rather than written straight to the page.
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole dialog in document order; each Begin on the scope manager must be
        /// matched by an End before the next element starts, or later output lands in the wrong
        /// scope.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            
#nullable restore
#line 12 "/Views/AssetCheck/_Note.cshtml"
  
    // Copies the page's ViewData so that adding modalTitle does not leak into the caller's
    // dictionary. A null or empty Note gives the "new note" title; any other text, e.g. "check
    // shelf", gives the "edit note" title.
    ViewDataDictionary viewDataDictionary = new ViewDataDictionary(ViewData)
    {
        { "modalTitle", string.IsNullOrEmpty(Model.Note) ? Localization.NoteNew : Localization.NoteEdit }
    };

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            // Self-closing partial element with an empty body, so all of its output comes from the
            // rendered header view.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "f41509b37483817865b9ef713747ecd81819a630e66d292a5125ddde7893914f5640", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The copied dictionary, carrying modalTitle, becomes the partial's ViewData.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = (global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary)viewDataDictionary;
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no tag helper replaced the content, the element's own body is rendered as its
            // content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n    ");
            // The lambda holds the form body; it runs only when the form's content is produced
            // after RunAsync, not at this point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f41509b37483817865b9ef713747ecd81819a630e66d292a5125ddde7893914f7325", async() => {
                WriteLiteral("\r\n");
#nullable restore
#line 21 "/Views/AssetCheck/_Note.cshtml"
         // With ShowReason the reason is a labelled dropdown; otherwise a hidden input still
         // renders an element with id Reason, so the script's $('#Reason').val() keeps returning
         // the model value.
         if (Model.ShowReason)
        {

#line default
#line hidden
#nullable disable
                WriteLiteral("            <div class=\"col-md-12 no-col-padding form-group\">\r\n                ");
#nullable restore
#line 23 "/Views/AssetCheck/_Note.cshtml"
           Write(Html.LabelFor(m => m.Reason, Localization.ReasonForNotFindingTheAsset));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                ");
#nullable restore
#line 24 "/Views/AssetCheck/_Note.cshtml"
           Write(Html.DropDownListFor(m => m.Reason, Model.ReasonList, new { @class = "custom-select form-control", tabindex = "1" }));

#line default
#line hidden
#nullable disable
                // Error message starts hidden; saveAssetNote shows it when a reason is required
                // but not chosen.
                WriteLiteral("\r\n                <span class=\"field-validation-error reason-error\" data-valmsg-replace=\"true\" style=\"display: none;\" data-valmsg-for=\"Reason\">");
#nullable restore
#line 25 "/Views/AssetCheck/_Note.cshtml"
                                                                                                                                                                                                Write(Localization.SelectOneOfTheValues);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span>\r\n            </div>\r\n");
#nullable restore
#line 27 "/Views/AssetCheck/_Note.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "/Views/AssetCheck/_Note.cshtml"
       Write(Html.HiddenFor(m => m.Reason));

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "/Views/AssetCheck/_Note.cshtml"
                        
        }

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n");
#nullable restore
#line 31 "/Views/AssetCheck/_Note.cshtml"
         // With ShowNote the note is an editable field rendered through the "StringField" editor
         // template with autofocus; otherwise a hidden Note input keeps the current value
         // available to the script.
         if (Model.ShowNote)
        {

#line default
#line hidden
#nullable disable
                WriteLiteral("            <div class=\"col-md-12 no-col-padding form-group\" id=\"setNoteBlock\">\r\n                ");
#nullable restore
#line 33 "/Views/AssetCheck/_Note.cshtml"
           Write(Html.LabelFor(m => m.Note, Localization.NoteForAdmin));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                ");
#nullable restore
#line 34 "/Views/AssetCheck/_Note.cshtml"
           Write(Html.EditorFor(m => m.Note, "StringField", new { readOnly = false, tabIndex = 1, @class = "autofocus", autofocus = true }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 36 "/Views/AssetCheck/_Note.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "/Views/AssetCheck/_Note.cshtml"
       Write(Html.HiddenFor(m => m.Note));

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "/Views/AssetCheck/_Note.cshtml"
                      
        }

#line default
#line hidden
#nullable disable
                WriteLiteral("    ");
            }
            );
            // The form element carries two helpers: FormTagHelper for the form itself and
            // RenderAtEndOfFormTagHelper, which appends deferred form content before the closing
            // tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Save calls the script function directly instead of submitting the form.
            WriteLiteral("\r\n</div>\r\n\r\n<fluent-button slot=\"action\" appearance=\"primary\" onclick=\"saveAssetNote();\">");
#nullable restore
#line 48 "/Views/AssetCheck/_Note.cshtml"
                                                                          Write(Localization.Save);

#line default
#line hidden
#nullable disable
            WriteLiteral("</fluent-button>\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
#nullable restore
#line 49 "/Views/AssetCheck/_Note.cshtml"
                                                                 Write(Localization.Cancel);

#line default
#line hidden
#nullable disable
            // formSubmitted is shared by saveAssetNote and the close handler and tells the handler
            // whether the dialog was closed by saving.
            WriteLiteral("</fluent-button>\r\n\r\n<script>\r\n    var formSubmitted = false;\r\n\r\n    function saveAssetNote() {\r\n        var note = $('#Note').val();\r\n        let reason = $('#Reason').val();\r\n\r\n        $(\"#Reason\").removeClass('input-validation-error');\r\n        $(\".reason-error\").hide();\r\n\r\n        if (");
#nullable restore
#line 63 "/Views/AssetCheck/_Note.cshtml"
       // The bool is emitted as a JavaScript literal: True becomes true. With ShowReason false the
       // check is false && ..., so reason is never validated; with true, a dropdown value of the
       // string "null" blocks saving.
       Write(Model.ShowReason.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(" && reason === \"null\") {\r\n            $(\"#Reason\").addClass('input-validation-error');\r\n            $(\".reason-error\").show();\r\n        } else {\r\n            if ($(\'.noteUpdate\').length > 0) {\r\n                if (!note.trim()) {\r\n                    $(\'.noteUpdate\').find(\'.noteCell\').removeClass(\'note\');\r\n                    $(\'.noteUpdate\').find(\'.noteCell .note\').removeClass(\'icon-ic_fluent_");
#nullable restore
#line 70 "/Views/AssetCheck/_Note.cshtml"
                                                                          // In rows marked noteUpdate, a blank or
                                                                          // whitespace-only note swaps the filled comment icon
                                                                          // for the regular one and drops the note class.
                                                                          Write("comment_20_filled");

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n                    $(\'.noteUpdate\').find(\'.noteCell .note\').addClass(\'icon-ic_fluent_");
#nullable restore
#line 71 "/Views/AssetCheck/_Note.cshtml"
                                                                     Write("comment_20_regular");

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n                } else {\r\n                    $(\'.noteUpdate\').find(\'.noteCell\').addClass(\'note\');\r\n                    $(\'.noteUpdate\').find(\'.noteCell .note\').addClass(\'icon-ic_fluent_");
#nullable restore
#line 74 "/Views/AssetCheck/_Note.cshtml"
                                                                 // A non-blank note sets the note class and the
                                                                 // filled icon instead.
                                                                 Write("comment_20_filled");

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n                    $(\'.noteUpdate\').find(\'.noteCell .note\').removeClass(\'icon-ic_fluent_");
#nullable restore
#line 75 "/Views/AssetCheck/_Note.cshtml"
                                                                        Write("comment_20_regular");

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n                }\r\n                updateNoteGrid(");
#nullable restore
#line 77 "/Views/AssetCheck/_Note.cshtml"
                          // The fourth argument is true only when IsFromAssignment is false: for
                          // true the script compares 'true' !== 'true', giving false.
                          Write(Model.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(", note, reason, \'");
#nullable restore
#line 77 "/Views/AssetCheck/_Note.cshtml"
                                              Write(Model.IsFromAssignment.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral("\' !== \'true\');\r\n            }\r\n\r\n            if(assetCheckHelper !== null)\r\n                assetCheckHelper.updateNote(");
#nullable restore
#line 81 "/Views/AssetCheck/_Note.cshtml"
                                        // Called whenever assetCheckHelper is not null, whether or
                                        // not any row is marked noteUpdate.
                                        Write(Model.Id);

#line default
#line hidden
#nullable disable
            // After saving, the flag is set and the last open dialog is hidden. Pressing Enter
            // (key code 13) in the form runs the same save and returns false, so the browser does
            // not submit the form.
            WriteLiteral(", note, reason);\r\n\r\n            formSubmitted = true;\r\n            $(\'.modal-dialog__content\').last().closest(\'fluent-dialog\')[0].hide();\r\n            return true;\r\n        }\r\n    };\r\n\r\n    $(\'#assetNoteForm\').keypress(function (e) {\r\n        var key = e.which;\r\n        if (key == 13) {\r\n            saveAssetNote();\r\n            return false;\r\n        }\r\n    });\r\n\r\n    $(\'.modal-dialog__content\').last().closest(\'fluent-dialog\').one(\'mimerexModalClose\', function () {\r\n        if (!formSubmitted) {\r\n            let $row = $(\'.inventory-table-data\').find(\'input[name=\"\' + ");
#nullable restore
#line 97 "/Views/AssetCheck/_Note.cshtml"
                                                                    // The close handler is attached with one(), so it
                                                                    // fires once per dialog. The asset Id is spliced
                                                                    // into an input[name="..."] selector to find the
                                                                    // grid row.
                                                                    Write(Model.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(" + \'\"]\');\r\n            if ($row.length > 0 && $row.attr(\'data-found\') === \'false\' && ");
#nullable restore
#line 98 "/Views/AssetCheck/_Note.cshtml"
                                                                                      // The row's selection is reset with true only if the
                                                                                      // row exists, its data-found is 'false' and
                                                                                      // RemoveSelectedOptionOnClosed is true; in every
                                                                                      // other unsaved case it is reset with false.
                                                                                      Write(Model.RemoveSelectedOptionOnClosed.ToString().ToLower());

#line default
#line hidden
#nullable disable
            WriteLiteral(") {\r\n                resetDoubleCheckboxSelection(");
#nullable restore
#line 99 "/Views/AssetCheck/_Note.cshtml"
                                        Write(Model.Id);

#line default
#line hidden
#nullable disable
            WriteLiteral(@", true);
            } else {
                resetDoubleCheckboxSelection(");
#nullable restore
#line 101 "/Views/AssetCheck/_Note.cshtml"
                                        Write(Model.Id);

#line default
#line hidden
#nullable disable
            // A close after saving only clears the flag. Either way, the noteUpdate marker is
            // removed from every table row, so the next save targets no stale row.
            WriteLiteral(@", false);
            }

        } else {
            formSubmitted = false;
        }

        $('tr').removeClass('noteUpdate');
    });
</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected when the page is activated; these properties stay at their default value until
        /// then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Strongly typed helper used for LabelFor, DropDownListFor, EditorFor and HiddenFor, so
        /// the field names and ids come from the model's property names.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SetNoteForAdminModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
