/*
 * Renders the body of a modal for picking people and groups from a grid. It outputs a shared
 * header partial titled with the model's popup label, an anti-forgery token, a validation summary,
 * and the grid with an optional label and a validation message. Select and Cancel buttons follow.
 * The header comes from a partial tag helper, whose execution context, runner and scope manager
 * are kept in fields while that tag is processed. The Select button runs a script that reads the
 * checked rows, passes them as person or role items to a suggestion plugin on the page, and closes
 * the dialog.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Groups__GroupsUsersSelector), @"mvc.1.0.view", @"/Views/Groups/_GroupsUsersSelector.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Mimerex.API;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Resources;
    
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"8266a58e9032be241a047ce1ef1f6bcda13575e417faefff75f03d954d642099", @"/Views/Groups/_GroupsUsersSelector.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Groups/_GroupsUsersSelector.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Groups__GroupsUsersSelector : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.GroupUserSelectorModel>
    {
        /// <summary>
        /// This static attribute is shared by every render. Its value is both the partial name
        /// given to the tag helper and an attribute recorded on the tag.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "_ModalHeader", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The scope manager is created on first use and bound to this page's writing-scope
        /// methods, so it buffers tag helper output on this page instance.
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
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("        \r\n");
            // Begin opens a scope for the self-closing partial tag. The body delegate is empty
            // because the tag has no content, and the string identifies this tag uniquely.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "8266a58e9032be241a047ce1ef1f6bcda13575e417faefff75f03d954d6420994407", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#line 3 "Views/Groups/_GroupsUsersSelector.cshtml"
// The copy constructor builds a new dictionary from this page's ViewData and adds modalTitle set
// to PopupLabel. The header sees the parent's entries, while the added key stays off the page's
// own ViewData.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData = new ViewDataDictionary(ViewData){ { "modalTitle", Model.PopupLabel } };

#line default
#line hidden
            __tagHelperExecutionContext.AddTagHelperAttribute("view-data", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.ViewData, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no tag helper replaced the content, the tag's empty child content is produced
            // before writing. End then closes the scope opened by Begin, so the two calls have to
            // stay paired.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<div class=\"modal-dialog__content__wrapper\">\r\n    ");
#line 7 "Views/Groups/_GroupsUsersSelector.cshtml"
Write(Html.AntiForgeryToken());

#line default
#line hidden
            WriteLiteral("\r\n    ");
#line 8 "Views/Groups/_GroupsUsersSelector.cshtml"
Write(Html.ValidationSummaryBootstrap(true));

#line default
#line hidden
            WriteLiteral("\r\n    <div class=\"no-col-padding form-group\">\r\n");
#line 10 "Views/Groups/_GroupsUsersSelector.cshtml"
         // Only an exact empty string hides the label; a null GridLabel passes this check.
         if (Model.GridLabel != string.Empty) { 

#line default
#line hidden
#line 11 "Views/Groups/_GroupsUsersSelector.cshtml"
       Write(Html.LabelFor(m => m.Grid, Model.GridLabel));

#line default
#line hidden
#line 12 "Views/Groups/_GroupsUsersSelector.cshtml"
        }

#line default
#line hidden
            WriteLiteral("        ");
#line 13 "Views/Groups/_GroupsUsersSelector.cshtml"
   // The extra view data goes to the "Grid" template, which reads RelevantDate and Suffix.
   Write(Html.DisplayFor(m => m.Grid, "Grid", new { RelevantDate = false, Suffix = "minus20" }));

#line default
#line hidden
            WriteLiteral("\r\n        ");
#line 14 "Views/Groups/_GroupsUsersSelector.cshtml"
   Write(Html.ValidationMessageFor(m => m.Grid, Localization.ChooseHdSection));

#line default
#line hidden
            WriteLiteral(@"
    </div>
</div>

<fluent-button slot=""action"" appearance=""primary"" onclick=""getSelectedValuesAndInsertItToField(); return false;"">");
#line 17 "Views/Groups/_GroupsUsersSelector.cshtml"
                                                                                                                               // Returning false in onclick stops the button's
                                                                                                                               // default action after the selection has been
                                                                                                                               // applied.
                                                                                                                               Write(Localization.Select);

#line default
#line hidden
            WriteLiteral("</fluent-button>\r\n<fluent-button slot=\"action\" onclick=\"closeModalDialog(this);\">");
#line 18 "Views/Groups/_GroupsUsersSelector.cshtml"
                                                               Write(Localization.Cancel);

#line default
#line hidden
            WriteLiteral(@"</fluent-button>

<script>
    function getSelectedValuesAndInsertItToField() {
        var $selected = $(""#""+""");
#line 21 "Views/Groups/_GroupsUsersSelector.cshtml"
          // The grid's id is placed in a quoted selector string, so only checkboxes in this grid's
          // selection cells are read.
          Write(Model.Grid.SafeNameForId);

#line default
#line hidden
            // A row with a null iRoleId becomes a person item built from iPersonId and sPerson.
            // Any other row becomes a role item built from iRoleId and sRole. PortraitHtml is the
            // avatar's outer HTML, or an empty string when the row has no avatar. The field id
            // comes from #groups-users-selector when it carries data-field-id. Otherwise it comes
            // from the last element whose fieldId data is non-empty.
            WriteLiteral(@""").find(""tbody > tr > .selection > input:checked"");
        var selectedItems = [];
        $selected.each(function (index, element) {
            var $row = $(this).parents('tr');
            var dataRow = $row.data(""row"");
            var portrait = $row.find('fluent-avatar').prop('outerHTML') || '';
            if (dataRow.iRoleId == null) {
                selectedItems.push({
                    IsPerson: true, Id: dataRow.iPersonId, Name: dataRow.sPerson, PortraitHtml: portrait
                });
            } else {
                selectedItems.push({
                    IsPerson: false, Id: dataRow.iRoleId, Name: dataRow.sRole, PortraitHtml: portrait
                });
            }
        });
        let $fieldHost = $('#groups-users-selector[data-field-id]');
        if ($fieldHost.length === 0)
            $fieldHost = $(document).find('[data-field-id]').filter(function () { return !!$(this).data(""fieldId""); }).last();
        let fieldIdValue = $fieldHost.data(""fieldId"");
 ");
            // The members box is the nearest [data-type=members] around the element with that id,
            // or else every such box in the document. .data then reads the plugin only from the
            // first match. If no plugin is found, the items are dropped and the dialog still
            // closes. It closes #groups-users-selector when present and .modal-dialog__content
            // otherwise.
            WriteLiteral(@"       let $suggestionBox = fieldIdValue ? $(document.getElementById(fieldIdValue)).closest('[data-type=members]') : $();
        $suggestionBox = $suggestionBox.length > 0 ? $suggestionBox : $(document).find('[data-type=members]');
        $suggestionBox = $suggestionBox.data('plugin_suggestion');
        $.each(selectedItems, function (i, item) {
            if ($suggestionBox !== undefined)
                $suggestionBox.addSelectedItemToList(item);
        });

        if ($('#groups-users-selector').length > 0){
            closeModalDialog('#groups-users-selector');
        } else {
            closeModalDialog('.modal-dialog__content');
        }

    }

</script>


");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The activator fills these injected properties before rendering. Html is typed to
        /// GroupUserSelectorModel for the lambdas above.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.GroupUserSelectorModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
