#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Sections__EditServiceCatalogue), @"mvc.1.0.view", @"/Views/Sections/_EditServiceCatalogue.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Mimerex.WebApp.Infrastructure;
    using Microsoft.AspNetCore.Mvc.Rendering;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Sections/_EditServiceCatalogue.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("Sha256", "ff19f727063e9cde5cca45d6d9e2ce1f0b6ef346de78c1806fbd57df9baa48c9", "/Views/Sections/_EditServiceCatalogue.cshtml")]
[global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("Sha256", "3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", "/Views/_ViewImports.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Sections__EditServiceCatalogue : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SectionsEditModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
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
        private global::Mimerex.WebApp.TagHelpers.FormSection __Mimerex_WebApp_TagHelpers_FormSection;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");

    string twoColumnsClass = "col-sm-6 col-md-6 no-col-padding form-group two-column-editor";

            WriteLiteral("\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-formsection", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ff19f727063e9cde5cca45d6d9e2ce1f0b6ef346de78c1806fbd57df9baa48c94389", async() => {
                WriteLiteral("\r\n    <div class=\"col-md-12 no-col-padding form-col\">\r\n        <div class=\"row admin-row form-group hideOnSectionShortcut multiselectCheckbox\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.ShowInServiceCatalogEnabled, new { groupid = "1", data_function = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.ShowInServiceCatalog, Mimerex.WebApp.Resources.Localization.ShowInServiceCatalogue));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.ShowInServiceCatalog, "true", Model.ShowInServiceCatalogEnabled ? (object)new { @for = "showInCatalog", groupid = 1 } : new { @for = "showInCatalog", groupid = 1, disabled = "disabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.ShowInServiceCatalog, Mimerex.WebApp.Resources.Localization.Yes, new { @for = "showInCatalog", noColon = "no-colon" }));
                WriteLiteral("\r\n            <br />\r\n            ");
                Write(Html.RadioButtonFor(m => m.ShowInServiceCatalog, "false", Model.ShowInServiceCatalogEnabled ? (object)new { @for = "notShowInCatalog", groupid = 1 } : new { @for = "notShowInCatalog", groupid = 1, disabled = "disabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.ShowInServiceCatalog, Mimerex.WebApp.Resources.Localization.No, new { @for = "notShowInCatalog", noColon = "no-colon" }));
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"admin-form-separator\">");
                Write(Mimerex.WebApp.Resources.Localization.Tiles);
                WriteLiteral("</div>\r\n        <div class=\"clearfix\"></div>\r\n\r\n        <div class=\"row admin-row section-icon\" id=\"IconPreview\">\r\n            <div class=\"section-icon-image\">\r\n                <img");
                BeginWriteAttribute("src", " src=\"", 1567, "\"", 1573, 0);
                EndWriteAttribute();
                WriteLiteral(" id=\"IconPreviewImage\" width=\"64\" height=\"64\" />\r\n            </div>\r\n            ");
                Write(Html.HiddenFor(m => m.LibraryIconId));
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"clearfix\"></div>\r\n\r\n        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n            <div>");
                Write(Html.ValidationMessageFor(m => m.ChangeIconEnabled, "", new { @class = "text-danger" }));
                WriteLiteral("</div>\r\n            ");
                Write(Html.CheckBoxFor(m => m.ChangeIconEnabled, new { groupid = "1", data_function = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            <a");
                BeginWriteAttribute("href", " href=\"", 2064, "\"", 2071, 0);
                EndWriteAttribute();
                BeginWriteAttribute("onclick", " onclick=\"", 2072, "\"", 2159, 5);
                WriteAttributeValue("", 2082, "ShowModalWindow(\'", 2082, 17, true);
#nullable restore
#line 34 "/Views/Sections/_EditServiceCatalogue.cshtml"
WriteAttributeValue("", 2099, Url.DefaultAction("ChangeIcon", "Section"), 2099, 43, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2142, "\');", 2142, 3, true);
                WriteAttributeValue(" ", 2145, "return", 2146, 7, true);
                WriteAttributeValue(" ", 2152, "false;", 2153, 7, true);
                EndWriteAttribute();
                WriteLiteral(" id=\"ChangeIcon\">");
                Write(Mimerex.WebApp.Resources.Localization.ChangeIcon);
                WriteLiteral("</a>\r\n        </div>\r\n\r\n        <div class=\"clearfix\"></div>\r\n\r\n        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.TileColorHexEnabled, new { groupid = "1", data_function = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.TileColorHex, Mimerex.WebApp.Resources.Localization.TileColor));
                WriteLiteral("\r\n            ");
                Write(Html.EditorFor(m => m.TileColorPicker, "TileColorField", new { AllColors = Model.AllColors, AllRecommendedColors = Model.AllRecommendedColors, Disabled = (!Model.TileColorHexEnabled), @class = "form-control", GroupID = 1 }));
                WriteLiteral("\r\n            ");
                Write(Html.HiddenFor(m => m.TileColorHex));
                WriteLiteral("\r\n            ");
                Write(Html.HiddenFor(m => m.TileColor));
                WriteLiteral("\r\n        </div>\r\n        <div class=\"clearfix\"></div>\r\n\r\n        <div");
                BeginWriteAttribute("class", " class=\"", 2919, "\"", 2963, 2);
                WriteAttributeValue("", 2927, twoColumnsClass, 2927, 16, false);
                WriteAttributeValue(" ", 2943, "multiselectCheckbox", 2944, 20, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n            ");
                Write(Html.CheckBoxFor(m => m.TileTypeEnabled, new { groupid = "1", data_function = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.TileType, Mimerex.WebApp.Resources.Localization.TileType));
                WriteLiteral("\r\n            ");
                Write(Html.DropDownListFor(m => m.TileType, Model.TileTypeChooser, new { id = "TileType", @class = "custom-select form-control", model = Model, Disabled = (!Model.TileTypeEnabled), GroupID = 1, onchange = "updateIconPreview(false)" }));
                WriteLiteral("\r\n        </div>\r\n\r\n        <div class=\"clearfix\"></div>\r\n        <div class=\"admin-form-separator\"></div>\r\n\r\n        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.nHdSectionOrderEnabled, new { groupid = "1", data_function = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.LabelFor(m => m.nHdSectionOrder, Mimerex.WebApp.Resources.Localization.OrderInTree));
                WriteLiteral("\r\n            <div class=\"shortInputField\">\r\n                ");
                Write(Html.EditorFor(m => m.nHdSectionOrder, "DoubleField", new { name = "nHdSectionOrder", wrapFormGroup = false, nextLine = false, GroupID = 1, autofocus = "autofocus", Disabled = (!Model.nHdSectionOrderEnabled), type = "number", @class = "form-control" }));
                WriteLiteral("\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"row admin-row form-group multiselectCheckbox\">\r\n            ");
                Write(Html.CheckBoxFor(m => m.KeywordsEnabled, new { groupid = "1", data_function = "ControlEnabledDisabled" }));
                WriteLiteral("\r\n            ");
                Write(Html.EditorFor(m => m.Keywords, "StringField", new { labelTextValue = Mimerex.WebApp.Resources.Localization.Keywords, wrapFormGroup = false, GroupID = 1, autofocus = "autofocus", Disabled = (!Model.KeywordsEnabled), @class = "form-control resizable-box ui-resizable" }));
                WriteLiteral("\r\n        </div>\r\n    </div>\r\n");
            }
            );
            __Mimerex_WebApp_TagHelpers_FormSection = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.FormSection>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_FormSection);
            BeginWriteTagHelperAttribute();
            WriteLiteral(Mimerex.WebApp.Resources.Localization.ServiceCatalogue);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Mimerex_WebApp_TagHelpers_FormSection.Title = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("title", __Mimerex_WebApp_TagHelpers_FormSection.Title, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Mimerex_WebApp_TagHelpers_FormSection.Expandable = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("expandable", __Mimerex_WebApp_TagHelpers_FormSection.Expandable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __Mimerex_WebApp_TagHelpers_FormSection.Expanded = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("expanded", __Mimerex_WebApp_TagHelpers_FormSection.Expanded, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SectionsEditModel> Html { get; private set; } = default!;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
