/*
 * Renders the admin security page for one property definition: a page title, a grid of rights and
 * a "scripts" section with a client-side helper that drives that grid. ExecuteAsync picks the
 * admin forms layout, builds the title, decides popup mode from ViewBag or the request, and writes
 * the title only outside popup mode. The grid is always written through the "Grid" display
 * template. The script embeds the kind id, the grid's element id and action URLs, opens a modal
 * editor to add or edit a right, posts selected ids for deletion, and refreshes this grid and the
 * opener window after each change.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_PropertyDefinition_Security), @"mvc.1.0.view", @"/Views/Admin/PropertyDefinition/Security.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Infrastructure.Attributes;
    using Mimerex.WebApp.Models.Admin;
    using Mimerex.WebApp.Models.Admin.PropertyDefinitions;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.TagHelpers;
    using Mimerex.WebApp.ViewModels.Admin;
    #nullable restore
    // SHA256 checksums of the view template and the shared imports it uses, which the Razor
    // hosting runtime compares to tell whether either source has changed.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"b63f9f644615cc52f8ca0b2acdd02d293a865ba3ddede3bcff9536be9e652104", @"/Views/Admin/PropertyDefinition/Security.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/PropertyDefinition/Security.cshtml")]
    #nullable disable
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_PropertyDefinition_Security : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.ViewModels.Admin.PropertyDefinitionSecurityViewModel>
    {
        /// <summary>
        /// Context of the tag helper element being rendered; Begin replaces it and End restores the
        /// enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily built scope manager below.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Scope manager that pairs StartTagHelperWritingScope and EndTagHelperWritingScope, so a
        /// tag helper's body output is buffered instead of written straight to the page.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Created on first use, so pages that render no tag helper never allocate one.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Runs every tag helper added to an execution context against that element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Holds the title's Text tag helper; a new instance is created on each render that writes
        /// the title.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
    // The layout renders this page's body and the "scripts" section defined below.
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    // For example, a Name of "Color" and a Security string of "Security" give "Color - Security".
    ViewBag.Title = Model.Name + " - " + Localization.Security;
    // Any non-null ViewBag.isPopup wins; otherwise popup mode is on only when the "Popup"
    // parameter equals "True" exactly, so "true" or a missing value gives false.
    Model.Popup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.GetParam("Popup") == "True";
    // In a popup the title block is skipped, but the grid and script are still written.
    if (Model.Popup == false) { 
                WriteLiteral("    <div class=\"page__title\">\r\n        ");
                // Opens the mimerex-text element; the lambda is its body, which writes the title
                // only when the helper or SetOutputContentAsync asks for the child content.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b63f9f644615cc52f8ca0b2acdd02d293a865ba3ddede3bcff9536be9e6521044946", async() => {
                    Write(ViewBag.Title);
                }
                );
                __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
                // The intent is set on the helper and also recorded as an attribute, so the
                // element's output attributes carry it.
                __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
                __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // If the helper left the content unchanged, the buffered body, the title, becomes
                // the element's content.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // Closes the element's scope, so later writes go back to the page itself.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    </div>\r\n");
    } 
// Rows can be dragged by elements with the "handle" class, and several rows can be selected at
// once, which deleteRight relies on.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { RowHandleClass = "handle", SelectableRows = true, MultiSelect = true }));
            WriteLiteral("\r\n\r\n");
            // The section body runs only when the layout renders "scripts", so Model and Url are
            // read at that point.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        function PropertyDefinitionSecurityHelper() {\r\n            this.KindId = \'");
                          // KindId is placed inside a quoted script string here, but unquoted in
                          // the calls to the modal editor.
                          Write(Model.KindId);
                WriteLiteral("\';\r\n            this.SelectedCount = 0;\r\n            this.SelectedIds = [];\r\n            this.GridSettings = new GridSettings($(\'#");
                                                  // SafeName must match the grid's element id;
                                                  // refreshGrid below looks the grid up by the same
                                                  // id.
                                                  Write(Model.Grid.SafeName);
                // Highlight, unhighlight and double-click events all recompute the command bar
                // from the number of selected rows; a double-click also opens the editor. addRight
                // opens the editor with kindRightId 0 and refreshes the grid once the modal's
                // callback runs.
                WriteLiteral("\'));\r\n            var self = this;\r\n\r\n            self.GridSettings.$grid.on(\'highlight\', function () {\r\n                self.setCommands();\r\n            });\r\n\r\n            self.GridSettings.$grid.on(\'unhighlight\', function () {\r\n                self.setCommands();\r\n            });\r\n\r\n            self.GridSettings.$grid.on(\'unhighlightMultiSelect\', function () {\r\n                self.setCommands();\r\n            });\r\n\r\n            self.GridSettings.$grid.on(\'dblclickRow\', function (e, key, data) {\r\n                self.editRight();\r\n                self.setCommands();\r\n            });\r\n        }\r\n        PropertyDefinitionSecurityHelper.prototype = {\r\n            setCommands: function () {\r\n                var self = this;\r\n                getNewCommands(1085, self.GridSettings.selectedRows().length, null, self.$grid);\r\n            },\r\n            addRight: function () {\r\n                var self = this;\r\n                ShowModalWindow(\'");
                            Write(Url.DefaultAction("EditSecurityRight", "PropertyDefinition"));
                WriteLiteral("\', { kindId: ");
                                                                                                                                                    Write(Model.KindId);
                // Editing acts only when exactly one row is selected and sends that row's "id";
                // with zero or several rows selected nothing happens.
                WriteLiteral(", kindRightId: 0 }, function () {\r\n                    self.refreshGrid();\r\n                });\r\n            },\r\n            editRight: function () {\r\n                var self = this;\r\n                if (self.GridSettings.selectedRows().length == 1) {\r\n                    var kindRightId = self.GridSettings.GetSelectedProperties(\"id\")[0];\r\n                    ShowModalWindow(\'");
                                Write(Url.DefaultAction("EditSecurityRight", "PropertyDefinition"));
                WriteLiteral("\', { kindId: ");
                                                                                                                                                      Write(Model.KindId);
                WriteLiteral(", kindRightId: kindRightId }, function () {\r\n                        self.refreshGrid();\r\n                    });\r\n                }\r\n            },\r\n            refreshGrid: function () {\r\n                $(\'#");
                       Write(Model.Grid.SafeName);
                // Besides this grid, refreshGrid updates the window that opened this page, when it
                // exists and the device is not mobile: it refreshes that window's property
                // definitions grid, or reloads the whole page if there is no such grid.
                // deleteRight first asks for confirmation and posts only when the destructive
                // button was chosen and at least one row is selected.
                WriteLiteral("\').alvaogrid(\'refresh\');\r\n\t\t\t\t\r\n\t\t\t\tif (LAYOUT_GLOBAL.device.mobileDeviceOrOA == false && openerExists()) {\r\n\t\t\t\t\tif (window.opener.$(\'#Admin-PropertyDefinitionsGrid\').length > 0) {\r\n\t\t\t\t\t\twindow.opener.$(\'#Admin-PropertyDefinitionsGrid\').alvaogrid(\'refresh\');\r\n\t\t\t\t\t} else {\r\n\t\t\t\t\t\twindow.opener.location.reload();\r\n\t\t\t\t\t}\r\n\t\t\t\t}\r\n            },\r\n            deleteRight: function () {\r\n                var self = this;\r\n                var text = Localization[\'WarningRemoveSelectedItems\'];\r\n                ShowModalDialog([\r\n                        DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                        DialogButtonFactory.CancelDestructive()\r\n                    ], text, Localization[\'Warning\'], function (result) {\r\n                    if (result === DialogButtons.Destructive) {\r\n                        if (self.GridSettings.selectedRows().length > 0) {\r\n                            $.post(\"");
                              // Receives every selected row's id in one post; the grid is
                              // refreshed once the request succeeds.
                              Write(Url.DefaultAction("DeleteSecurityRights", "PropertyDefinition"));
                WriteLiteral("\", { ids: self.GridSettings.GetSelectedProperties(\"id\") }, function (data) {\r\n                                self.refreshGrid();\r\n                            });\r\n                        }\r\n                    }\r\n                });\r\n            }\r\n\r\n        };\r\n        var propertyDefinitionSecurityHelper = new PropertyDefinitionSecurityHelper();\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected properties are assigned before ExecuteAsync runs; Url builds the action URLs
        /// and Html renders the grid.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.ViewModels.Admin.PropertyDefinitionSecurityViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
