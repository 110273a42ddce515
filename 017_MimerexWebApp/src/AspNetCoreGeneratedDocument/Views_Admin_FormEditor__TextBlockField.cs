/*
 * Renders one draggable form-editor item for a text block from a TextBlockFieldViewModel. The
 * outer element carries data-id, a data-guid generated fresh on every render, the integer value of
 * ColumnType.TextBlock as data-type, and a localized data-title, plus an extra class when Id is 0.
 * The header shows either a new-block label or the plain text. It keeps the raw HTML and the
 * in-text image upload id in hidden elements. The edit command's inline editTextBlock script hands
 * the enclosing item to the formEditor jQuery plugin with the 'setTextBlockShowModal' command.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_FormEditor__TextBlockField), @"mvc.1.0.view", @"/Views/Admin/FormEditor/_TextBlockField.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7bbf922b83d8f1f18523bb0aaa124964a2109877e292b112b869d499e3850c7c", @"/Views/Admin/FormEditor/_TextBlockField.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/FormEditor/_TextBlockField.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_FormEditor__TextBlockField : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.FormEditor.TextBlockFieldViewModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div data-id=\"");
#nullable restore
            Write(Model.Id);
#nullable disable
            WriteLiteral("\" data-guid=\"");
#nullable restore
            // A new Guid is made on each render, so two renders of the same block get different
            // data-guid values even when data-id matches.
            Write(global::System.Guid.NewGuid());
#nullable disable
            WriteLiteral("\" data-type=\"");
#nullable restore
            // Cast to int so the attribute holds the enum's number rather than its name.
            Write((int)Mimerex.WebApp.Models.Sections.FormEditor.ColumnType.TextBlock);
#nullable disable
            WriteLiteral("\" data-title=\"");
#nullable restore
            Write(Mimerex.WebApp.Resources.Localization.NewTextBlock);
#nullable disable
            WriteLiteral("\"");
            // The last argument is the number of attribute values written before
            // EndWriteAttribute. It must match the three WriteAttributeValue calls that follow.
            BeginWriteAttribute("class", " class=\"", 339, "\"", 449, 3);
            WriteAttributeValue("", 347, "new-form-editor-item", 347, 20, true);
            WriteAttributeValue(" ", 367, "new-form-editor-item-textblock", 368, 31, true);
#nullable restore
            // An Id of 0 marks an unsaved item. For example, Id 0 yields the classes
            // new-form-editor-item, new-form-editor-item-textblock and new-form-editor-item-new.
            WriteAttributeValue(" ", 398, Model.Id == 0 ? "new-form-editor-item-new" : "", 399, 50, false);
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"new-form-editor-item-header\">\r\n        <div class=\"new-form-editor-item-header-gripper icon-ic_fluent_re_order_dots_vertical_20_regular\"></div>\r\n        <div class=\"new-form-editor-item-header-icons\">\r\n            <div");
            BeginWriteAttribute("title", " title=\"", 687, "\"", 718, 1);
#nullable restore
            WriteAttributeValue("", 695, Mimerex.WebApp.Resources.Localization.TextBlock, 695, 23, false);
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 719, "\"", 875, 4);
            WriteAttributeValue("", 727, "new-form-editor-item-header-icons-icon", 727, 38, true);
            WriteAttributeValue(" ", 765, "new-form-editor-item-header-icons-icon-process", 766, 47, true);
            // The icon class is built from two parts. This part has a space prefix and the next
            // has none, so they join into one class token, icon-ic_fluent_text_field_20_regular.
            WriteAttributeValue(" ", 812, "icon-ic_fluent_", 813, 16, true);
#nullable restore
            WriteAttributeValue("", 828, "text_field_20_regular", 828, 47, false);
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n        </div>\r\n        <div class=\"new-form-editor-item-header-name text-block-text\">\r\n            <span class=\"new-form-editor-item-header-name-text\">\r\n");
#nullable restore
            // Unsaved blocks (Id 0) show the localized placeholder, and saved ones show PlainText
            // instead.
            if (Model.Id == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                        <span>");
#nullable restore
                Write(Mimerex.WebApp.Resources.Localization.NewTextBlockField);
#nullable disable
                WriteLiteral("</span>\r\n");
#nullable restore
            }
            else
            {

#line default
#line hidden
#nullable disable
#nullable restore
                // Write HTML-encodes the plain text, so any markup in it appears as visible text
                // in the header.
                Write(Model.PlainText);

#line default
#line hidden
#nullable disable
#nullable restore
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </span>\r\n            <div class=\"new-form-editor-item-header-name-html\" style=\"display: none\">\r\n                ");
#nullable restore
            // Html.Raw writes TextHtml without encoding. The surrounding div is hidden, so the
            // markup stays in the page but only the plain text above is shown.
            Write(Html.Raw(Model.TextHtml));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"new-form-editor-item-header-name-guid\" style=\"display: none\">\r\n                ");
#nullable restore
            // The upload id sits in its own hidden element and is HTML-encoded by Write.
            Write(Model.IntextImagesUniqueUploadId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <span class=\"new-form-editor-item-header-name-text-addition\"></span>\r\n        </div>\r\n        <div class=\"new-form-editor-item-header-commands\">\r\n            <div class=\"new-form-editor-item-header-commands-command new-form-editor-item-header-commands-command-expand-field new-form-editor-item-empty-body\">\r\n            </div>\r\n            <div class=\"new-form-editor-item-header-commands-command new-form-editor-item-header-commands-command-remove-from-form\">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 2171, "\"", 2227, 3);
            WriteAttributeValue("", 2179, "command-img", 2179, 11, true);
            WriteAttributeValue(" ", 2190, "icon-ic_fluent_", 2191, 16, true);
#nullable restore
            // The same two-part join as the item icon gives the single class
            // icon-ic_fluent_delete_20_regular.
            WriteAttributeValue("", 2206, "delete_20_regular", 2206, 21, false);
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 2228, "\"", 2264, 1);
#nullable restore
            WriteAttributeValue("", 2236, Mimerex.WebApp.Resources.Localization.RemoveFromForm, 2236, 28, false);
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n            </div>\r\n            <div class=\"new-form-editor-item-header-commands-command new-form-editor-item-header-commands-command-edit-field\">\r\n                <div");
            BeginWriteAttribute("class", " class=\"", 2442, "\"", 2496, 3);
            WriteAttributeValue("", 2450, "command-img", 2450, 11, true);
            WriteAttributeValue(" ", 2461, "icon-ic_fluent_", 2462, 16, true);
#nullable restore
            WriteAttributeValue("", 2477, "edit_20_regular", 2477, 19, false);
#nullable disable
            EndWriteAttribute();
            // editTextBlock is the function defined in the script at the end of this item.
            WriteLiteral(" onclick=\"editTextBlock()\"");
            BeginWriteAttribute("title", " title=\"", 2523, "\"", 2549, 1);
#nullable restore
            WriteAttributeValue("", 2531, Mimerex.WebApp.Resources.Localization.Edit, 2531, 18, false);
#nullable disable
            EndWriteAttribute();
            // The script is emitted with every item, so each render redefines the same global
            // editTextBlock. It reads the global event object. parents() returns every ancestor
            // with the item class, not only the nearest one, and all of them are passed to the
            // plugin.
            WriteLiteral("></div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<script>\r\n    function editTextBlock() {\r\n        var elem = $(event.target).parents('.new-form-editor-item');\r\n        $('#form-editor').formEditor(elem, 'setTextBlockShowModal');\r\n    };\r\n</script>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are set by dependency injection before the page executes. Html supplies
        /// Raw for the hidden HTML block.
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
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.FormEditor.TextBlockFieldViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
