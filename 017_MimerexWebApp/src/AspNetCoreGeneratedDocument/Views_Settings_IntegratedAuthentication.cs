/*
 * Renders the admin settings page for integrated authentication on top of the admin layout, typed
 * to a settings model that carries a grid. Its header holds a back link to the settings index and
 * a page title, followed by a raw help block and the model's grid. A "scripts" section then wires
 * grid selection events to add, edit and delete actions that use modal windows and a POST. A
 * single tag helper context field is shared by both header elements, so each Begin on the scope
 * manager must be matched by its End before the next element starts.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Settings_IntegratedAuthentication), @"mvc.1.0.view", @"/Views/Settings/IntegratedAuthentication.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
using Mimerex.WebApp.Models.Grid;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
using Mimerex.WebApp.Models.Settings;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\AIAgents\SourceDiscoveryStories\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Razor.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\AIAgents\SourceDiscoveryStories\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\AIAgents\SourceDiscoveryStories\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\AIAgents\SourceDiscoveryStories\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"8465512a16739546332f36b52e1c24cf87f7c64f269b55a68f3b2f4cfe4edbfe", @"/Views/Settings/IntegratedAuthentication.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Settings/IntegratedAuthentication.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Settings_IntegratedAuthentication : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Settings.SettingsIntegratedAuthenticationModel>
    #nullable disable
    {
        /// <summary>
        /// Holds the context of the tag helper element being rendered. Each Begin call on the scope
        /// manager replaces it, and each End call restores the enclosing value, so at most one
        /// element is in progress at a time.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives the text captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute, which turns written output into a plain string attribute
        /// value.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// The manager routes a tag helper's child content into a separate writing scope through
        /// the Start and End delegates, so that content is buffered and not written straight to the
        /// page.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The manager is created on first use because it needs instance methods as
                // delegates, and a field initializer cannot refer to the instance.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager;
        /// <summary>
        /// Each helper field is reassigned by CreateTagHelper every time its element renders, so no
        /// state carries over between renders.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.BackNavigation __Mimerex_WebApp_TagHelpers_BackNavigation;
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page strictly in document order: title and layout, the header elements, the
        /// help text, the grid, and then the scripts section.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 13 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
  
    // With resource values "Settings" and "Integrated authentication", the title becomes "Settings
    // - Integrated authentication".
    ViewBag.Title = string.Format("{0} - {1}", Localization.Settings, Localization.IntegratedAuthentication);
    // This page's body and the "scripts" section defined below are both handed to this layout for
    // rendering.
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"page__title\">\r\n    ");
            // The element is self-closing, so its child-content delegate is empty. The string
            // argument serves only as this element's unique id for the scope manager.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-back-navigation", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "8465512a16739546332f36b52e1c24cf87f7c64f269b55a68f3b2f4cfe4edbfe4765", async() => {
            }
            );
            __Mimerex_WebApp_TagHelpers_BackNavigation = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.BackNavigation>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_BackNavigation);
            // Output written until EndWriteTagHelperAttribute goes into a buffer, so the URL from
            // the next call ends up as the href string instead of page markup.
            BeginWriteTagHelperAttribute();
#nullable restore
#line 17 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                                                                          // The empty anonymous object passes no extra route
                                                                          // values.
                                                                          WriteLiteral(Url.DefaultAction("Index", "Settings", new { }));

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // The value is set on the helper itself and also recorded in the context, so the
            // helper reads it as a property and the output can still show it as an attribute.
            __Mimerex_WebApp_TagHelpers_BackNavigation.Href = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("href", __Mimerex_WebApp_TagHelpers_BackNavigation.Href, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Opens a title attribute that is built from one value part. That part is added next
            // and closed by EndAddHtmlAttributeValues.
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "title", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 17 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
// The false flag marks the value as an expression rather than literal text, so it is HTML-encoded
// when written.
AddHtmlAttributeValue("", 439, Localization.Settings, 439, 22, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // If no helper replaced the element's content, SetOutputContentAsync runs the
            // child-content delegate to fill it. Here that delegate writes nothing.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must follow every Begin. Otherwise the next element would nest inside this one.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    ");
            // Unlike the back link, this element has a body: the localized page title, which only
            // appears if the child content is executed.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "8465512a16739546332f36b52e1c24cf87f7c64f269b55a68f3b2f4cfe4edbfe6857", async() => {
#nullable restore
#line 18 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
Write(Localization.IntegratedAuthentication);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 18 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
// Intent is set before RunAsync, so the helper can see the pageTitle value while it processes the
// element.
__Mimerex_WebApp_TagHelpers_Text.Intent = Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n</div>\r\n\r\n<div class=\"col-md-12 no-col-padding form-col\">\r\n    <span class=\"help-block column-description\">\r\n        ");
#nullable restore
#line 22 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
   // Html.Raw skips encoding, so any markup in the localized help string is rendered as HTML.
   Write(Html.Raw(Localization.IntegratedAuthenticationHelp));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </span>\r\n</div>\r\n");
#nullable restore
#line 24 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
// Renders Model.Grid through the display template named "Grid" and passes handleCommands = true to
// it as additional view data.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { handleCommands = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // The delegate runs only when the layout renders the "scripts" section. In ASP.NET
            // Core, a defined section that the layout never renders causes an error at render
            // time.
            DefineSection("scripts", async() => {
                WriteLiteral(@"
    <script language=""javascript"">
         var gridSettings = new GridSettings($('#");
#nullable restore
#line 29 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                     // The id selector only finds the grid if this SafeName matches the id that
                     // the grid template gives its element.
                     Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"'));
         function addIntegratedAuthentication() {
             ShowModalWindow('");
#nullable restore
#line 31 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                        // Adding opens the modal with id 0 and passes refreshAdminGrid as the
                        // callback.
                        Write(Url.DefaultAction("IPRange", "Settings"));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"', { id: 0 }, refreshAdminGrid);
         }
         function editIntegratedAuthentication() {
             var row = $('#");
#nullable restore
#line 34 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                     Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                // Editing reads the data-row JSON of the highlighted row. If several rows are
                // highlighted, jQuery's attr returns the first row's value, so only that row is
                // edited.
                WriteLiteral(@"').find("".highlight"");
             var jsonData = jQuery.parseJSON(row.attr('data-row'));
             ShowModalWindow('");
#nullable restore
#line 36 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                        Write(Url.DefaultAction("IPRange", "Settings"));

#line default
#line hidden
#nullable disable
                // Deleting gathers the ids of every highlighted row. With none highlighted, no
                // dialog appears and nothing is sent.
                WriteLiteral(@"', { id: jsonData.id }, refreshAdminGrid);
         }
         function deleteIntegratedAuthentication() {
             var itemsToDelete = [];
             var items = gridSettings.$grid.find("".highlight"");
             $.each(items, function (index, item) {
                 var rowData = $(item).data('row');
                 itemsToDelete.push(rowData.id);
             });
             if (itemsToDelete.length > 0) {
                      ShowModalDialog([
                             DialogButtonFactory.Destructive({ text: Localization['Remove2'] }),
                             DialogButtonFactory.CancelDestructive()
                         ], Localization['WarningRemoveSelectedItems'], Localization['Warning'], function (result) {
                     if (result === DialogButtons.Destructive) {
                         $.post(""");
#nullable restore
#line 54 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                           // After the Destructive button is confirmed, the ids are posted as one
                           // string joined with ", ". For example, ids 3 and 7 are sent as "3, 7".
                           Write(Url.DefaultAction("DeleteIntegratedAuthentication", "Settings"));

#line default
#line hidden
#nullable disable
                WriteLiteral(@""", { ids: itemsToDelete.join("", "") }, function () {
                             window.location.replace(""");
#nullable restore
#line 55 "D:\MimerexDB\FW\25.11\GIT - VS CODE\Mimerex\Mimerex\Areas\Project\Mimerex.Apps\Settings\IntegratedAuthentication.cshtml"
                                                // location.replace reloads the page without adding a
                                                // history entry, so the page reflects the deletion.
                                                Write(Url.DefaultAction("IntegratedAuthentication", "Settings"));

#line default
#line hidden
#nullable disable
                // Every selection change and every double-click re-requests commands. The
                // concatenated pieces below form the selector ".highlight". One highlighted row
                // sends its id, several send -1, and none send null; the 1024 argument is the same
                // in all three cases.
                WriteLiteral(@""");
                         });
                     }
                 });
             }
         }
         gridSettings.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
             setDetailAndCallCommands();
         });

        gridSettings.$grid.on('unhighlight', function (e, key, data, checkBoxUsed) {
             setDetailAndCallCommands();
         });

         gridSettings.$grid.on('dblclickRow', function (e, key, data) {
             editIntegratedAuthentication();
             setDetailAndCallCommands();
         });

         gridSettings.$grid.on('unhighlightMultiSelect', function () {
             setDetailAndCallCommands();
         });

         function setDetailAndCallCommands() {
             var row = gridSettings.$grid.find(""."
                    + "highlight"
                    + "\");" + @"
             if(row.length == 1 ) {
                 var jsonData = jQuery.parseJSON(row.attr('data-row'));
                 getNewCommands(1024, jsonData.id, null, gridSettings.$grid);
             }
             else if (row.length > 1) {
                 getNewCommands(1024, -1, null, gridSettings.$grid);
             }
             else if (row.length == 0) {
                 getNewCommands(1024, null, null, gridSettings.$grid);
             }
         }
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework sets these injected properties after construction, and default! is
        /// replaced at that point. Url and Html are used in ExecuteAsync and in the scripts
        /// section.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html is typed to the page model, which lets DisplayFor take the m =&gt; m.Grid
        /// expression.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Settings.SettingsIntegratedAuthenticationModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
