#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_FormEditor__FormView), @"mvc.1.0.view", @"/Views/Admin/FormEditor/_FormView.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore;
    using global::Microsoft.AspNetCore.Authentication.Cookies;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Localization;
    using global::Microsoft.AspNetCore.Mvc.Localization;
    using global::Microsoft.AspNetCore.Routing;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mimerex.WebApp.ViewModels.Admin.FormEditor;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"aba48ee89c024dd062a64de2525fb8068893ed0b501086a4949c404c759abb43", @"/Views/Admin/FormEditor/_FormView.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/FormEditor/_FormView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_FormEditor__FormView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.FormEditor.FormViewViewModel>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", "form-editor-view-field--full", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;

        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n<div class=\"form-editor-view-fields\">\r\n");
            if (Model.Items.Any())
            {
                foreach (IFormEditorItemViewModel item in Model.Items.OrderBy(i => i.Order))
                {
                    string icon = GetIcon(item);
                    string spanClass = GetSpanClass(item);
                    string gridColumnStyle = GetGridColumnStyle(item);

                    switch (item)
                    {
                        case ColumnFieldViewModel column:
                            WriteLiteral("                    <div");
                            BeginWriteAttribute("class", " class=\"", 2977, "\"", 3018, 2);
                            WriteAttributeValue("", 2985, "form-editor-view-field", 2985, 22, true);
                            WriteAttributeValue(" ", 3007, spanClass, 3008, 10, false);
                            EndWriteAttribute();
                            BeginWriteAttribute("style", " style=\"", 3019, "\"", 3037, 1);
                            WriteAttributeValue("", 3027, gridColumnStyle, 3027, 10, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                        <i");
                            BeginWriteAttribute("class", " class=\"", 3067, "\"", 3123, 3);
                            WriteAttributeValue("", 3075, "icon-ic_fluent_", 3075, 15, true);
                            WriteAttributeValue("", 3090, icon, 3090, 5, false);
                            WriteAttributeValue(" ", 3095, "form-editor-view-field-icon", 3096, 28, true);
                            EndWriteAttribute();
                            WriteLiteral("></i>\r\n                        <fluent-text size=\"200\" class=\"form-editor-view-field-text\">\r\n                            ");
                            Write(column.Title);
                            WriteLiteral("\r\n");
                            if (column.IsMandatory)
                            {
                                WriteLiteral("                                <span class=\"form-editor-view-field-required\">*</span>\r\n");
                            }
                            WriteLiteral("                        </fluent-text>\r\n                    </div>\r\n");
                            break;

                        case TextBlockFieldViewModel textBlock:
                            WriteLiteral("                    <div class=\"form-editor-view-field form-editor-view-field--full form-editor-view-field--text-block\"");
                            BeginWriteAttribute("style", " style=\"", 3732, "\"", 3750, 1);
                            WriteAttributeValue("", 3740, gridColumnStyle, 3740, 10, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                        <i");
                            BeginWriteAttribute("class", " class=\"", 3780, "\"", 3836, 3);
                            WriteAttributeValue("", 3788, "icon-ic_fluent_", 3788, 15, true);
                            WriteAttributeValue("", 3803, icon, 3803, 5, false);
                            WriteAttributeValue(" ", 3808, "form-editor-view-field-icon", 3809, 28, true);
                            EndWriteAttribute();
                            WriteLiteral("></i>\r\n                        <fluent-text size=\"200\" class=\"form-editor-view-field-text\">");
                            Write(textBlock.PlainText);
                            WriteLiteral("</fluent-text>\r\n                    </div>\r\n");
                            break;

                        case SectionFieldViewModel section:
                            WriteLiteral("                    <div class=\"form-editor-view-field form-editor-view-field--full form-editor-view-field--section\"");
                            BeginWriteAttribute("style", " style=\"", 4191, "\"", 4209, 1);
                            WriteAttributeValue("", 4199, gridColumnStyle, 4199, 10, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                        <i");
                            BeginWriteAttribute("class", " class=\"", 4239, "\"", 4295, 3);
                            WriteAttributeValue("", 4247, "icon-ic_fluent_", 4247, 15, true);
                            WriteAttributeValue("", 4262, icon, 4262, 5, false);
                            WriteAttributeValue(" ", 4267, "form-editor-view-field-icon", 4268, 28, true);
                            EndWriteAttribute();
                            WriteLiteral("></i>\r\n                        <fluent-text size=\"300\" weight=\"semibold\" class=\"form-editor-view-field-text\">");
                            Write(section.Title);
                            WriteLiteral("</fluent-text>\r\n                    </div>\r\n");
                            break;
                    }
                }
            }
            else
            {
                WriteLiteral("        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "aba48ee89c024dd062a64de2525fb8068893ed0b501086a4949c404c759abb4311994", async() => {
                    WriteLiteral("\r\n            ");
                    Write(global::Mimerex.WebApp.Resources.Localization.NoFieldsDefinedForThisForm);
                    WriteLiteral("\r\n        ");
                }
                );
                __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
                __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.small;
                __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                __Mimerex_WebApp_TagHelpers_Text.Class = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n");
            }
            WriteLiteral("</div>\r\n\r\n");
            if (Model.HasCustomJavascript || Model.EditFormUrl != null)
            {
                WriteLiteral("    <div class=\"form-editor-view-info\">\r\n");
                if (Model.HasCustomJavascript)
                {
                    WriteLiteral(@"            <p class=""form-editor-view-info-row"">
                <i class=""icon-ic_fluent_javascript_20_regular form-editor-view-info-icon""></i>
                <fluent-text size=""200"">
                        ");
                    Write(Html.Raw(string.Format(global::Mimerex.WebApp.Resources.Localization.FormHasDefinedCustomJavascript, $"<a size=\"200\" onclick=\"return openPopup(event, '{Model.JavascriptUrl}');\">javascript</a>")));
                    WriteLiteral(@"
                    </fluent-text>
            </p>
            <div class=""clearfix""></div>
");
                }
                if (Model.EditFormUrl != null)
                {
                    WriteLiteral("            <fluent-button appearance=\"outline\" class=\"form-editor-view-info-action\"");
                    BeginWriteAttribute("onclick", "\r\n                           onclick=\"", 5514, "\"", 5598, 5);
                    WriteAttributeValue("", 5552, "return", 5552, 6, true);
                    WriteAttributeValue(" ", 5558, "openPopup(event,", 5559, 17, true);
                    WriteAttributeValue(" ", 5575, "'", 5576, 2, true);
                    WriteAttributeValue("", 5577, Model.EditFormUrl, 5577, 18, false);
                    WriteAttributeValue("", 5595, "');", 5595, 3, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <i slot=\"start\" class=\"icon-ic_fluent_edit_20_regular form-editor-view-info-action-icon\"></i>\r\n                ");
                    Write(global::Mimerex.WebApp.Resources.Localization.Edit);
                    WriteLiteral("\r\n            </fluent-button>\r\n");
                }
                WriteLiteral("    </div>\r\n");
            }
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998

        private static string GetIcon(IFormEditorItemViewModel item)
        {
            return item switch
            {
                TextBlockFieldViewModel => "text_field_20_regular",
                SectionFieldViewModel => "arrow_expand_all_20_regular",
                ColumnFieldViewModel col => GetColumnIcon(col),
                _ => "form_20_regular"
            };
        }

        private static string GetColumnIcon(ColumnFieldViewModel col)
        {
            if (col.IsRequestedForColumn)
                return "person_20_regular";

            if (col.IsObjectsColumn)
                return "phone_laptop_20_regular";

            if (col.IsSLAColumn || col.UseColumnValue)
                return "group_list_20_regular";

            if (col.IsNameColumn)
                return "text_case_title_20_regular";

            if (col.IsCommentColumn || (col.DataType == "Nvarchar" && col.Multiline))
                return "text_number_format_20_regular";

            return col.DataType switch
            {
                "DateTime"               => "calendar_clock_20_regular",
                "Date"                   => "calendar_20_regular",
                "Bit"                    => "checkbox_checked_20_regular",
                "Int" or "Float"         => "shifts_day_20_regular",
                "IntWithValueList"       => "group_list_20_regular",
                "NvarcharWithValueList"  => "group_list_20_regular",
                "User"                   => "person_20_regular",
                _                        => "text_case_title_20_regular"
            };
        }

        private static string GetSpanClass(IFormEditorItemViewModel item)
        {
            return item.ColSpan > 1 ? "form-editor-view-field--full" : "form-editor-view-field--half";
        }

        private static string GetGridColumnStyle(IFormEditorItemViewModel item)
        {
            if (item.ColSpan > 1)
                return string.Empty;

            int gridColumn = (item.Column ?? 0) + 1;

            return $"grid-column: {gridColumn}; grid-row: {(item.Order + 1).ToString()};";
        }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.FormEditor.FormViewViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
