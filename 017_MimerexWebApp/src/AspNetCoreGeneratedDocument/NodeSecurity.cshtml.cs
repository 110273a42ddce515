/*
 * Renders the security-rights page for one node: a title, a grid of rights and a script section
 * that lets the user add, edit and delete those rights. ExecuteAsync writes the markup in page
 * order, and first works out popup mode from ViewBag or the request. In popup mode the title block
 * is left out. The page title goes through the mimerex-text tag helper, using the shared execution
 * context, scope manager and runner fields. The "scripts" section opens modal editors and posts
 * deletions, and after each change it refreshes this grid and the opener window's list.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Node_NodeSecurity), @"mvc.1.0.view", @"/Views/Node/NodeSecurity.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Mimerex.WebApp.Infrastructure;
    using MimerexMvc = global::Mimerex.WebApp;

    #line default
    #line hidden
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"74df714ceb2237dc8e3b81dc60059868e1a8371a7739094ac6eebd5077ef71b9", @"/Views/Node/NodeSecurity.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Node/NodeSecurity.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Node_NodeSecurity : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MimerexMvc.Models.Nodes.NodeSecurityModel>
    {
        /// <summary>
        /// Holds the tag helper scope in progress; Begin sets it and End restores the enclosing
        /// one, so each Begin must be paired with an End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built lazily on first use and bound to StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, so tag helper child content is captured into its own buffer
        /// rather than written straight to the page.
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
        /// <summary>
        /// Reassigned through CreateTagHelper each time the title element is rendered.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 1 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
  
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    // The model name and the localized NodeSecurity text are joined by " - ", so a node named
    // "Docs" gives "Docs - " followed by that text.
    ViewBag.Title = Model.Name + " - " + Mimerex.WebApp.Resources.Localization.NodeSecurity;
    // A ViewBag value wins when present. Otherwise the page is a popup only when the "Popup"
    // parameter is exactly "True", so "true" or a missing parameter gives false.
    bool isPopup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.GetParam("Popup") == "True";
    // Written into the script below as the type returned by getCommandType.
    int commandsId = 1059;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 9 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
Write(Html.AntiForgeryToken());

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 10 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
Write(Html.ValidationSummaryBootstrap(true));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 11 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
// The page title block appears only outside popup mode, where the popup window presumably shows
// its own caption.
if (!isPopup)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            // Opens a scope for the mimerex-text element. The lambda writes ViewBag.Title as child
            // content, and it runs only when the helper or SetOutputContentAsync asks for it.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "74df714ceb2237dc8e3b81dc60059868e1a8371a7739094ac6eebd5077ef71b95516", async() => {
#nullable restore
#line 14 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 14 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
// The Intent property is set and then recorded as the "intent" attribute, so the helper sees
// pageTitle when it runs.
__Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper left the content untouched, the child lambda is run here so the title
            // still appears in the output.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope opened by Begin; skipping this would leave later tag helpers nested
            // inside the title's scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 15 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
     // Renders the "Grid" display template with extra view data. It selects rows by handle, allows
     // editing and turns on double-click, which the script uses for editRight.
     Write(Html.DisplayFor(m => m.Grid, "Grid", new { selectMode = "handle", editable = true, onDblClick = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 19 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
// The field name comes from the expression, so the form carries an "isPopup" value matching the
// mode chosen above.
Write(Html.HiddenFor(m => isPopup));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // The body runs only when the layout renders the "scripts" section, so the values
            // below are read at that point.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        var gridSettings = new GridSettings($(\'#");
#nullable restore
#line 25 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
// SafeName is used as an element id inside a jQuery '#' selector, so it has to match the id the
// Grid template gives the grid.
Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("\'));\r\n        var personId = \'");
#nullable restore
#line 26 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                   // PersonId and RoleId end up inside single-quoted JavaScript strings and are
                   // sent with every add and edit request.
                   Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\';\r\n        var roleId = \'");
#nullable restore
#line 27 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                  Write(Model.RoleId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\';\r\n\r\n        var commandHandler = new MimerexCommandHandler({\r\n            $grid: gridSettings.$grid,\r\n            getCommandType: function (selectedRows) {\r\n                return { type: ");
#nullable restore
#line 32 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                         Write(commandsId);

#line default
#line hidden
#nullable disable
                // refreshGrid reloads this grid, then the opener's person list grid, or else its
                // role list grid, or else reloads the whole opener page.
                WriteLiteral(", param1: selectedRows.length, param2: null };\r\n            }\r\n        });\r\n\r\n        function refreshGrid() {\r\n            gridSettings.$grid.alvaogrid(\'refresh\');\r\n            if (openerExists()) {\r\n                if (window.opener.$(\'#Hd-PersonListCtrl\').length > 0) {\r\n                    window.opener.$(\'#Hd-PersonListCtrl\').alvaogrid(\'refresh\');\r\n                } else if (window.opener.$(\'#Hd-RoleListCtrl\').length > 0) {\r\n                    window.opener.$(\'#Hd-RoleListCtrl\').alvaogrid(\'refresh\');\r\n                } else {\r\n                    window.opener.location.reload();\r\n                }\r\n            }\r\n        }\r\n\r\n        function addRight() {\r\n            ShowModalWindow(\'");
#nullable restore
#line 48 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                        // addRight opens the EditNodeSecurityRight editor with id 0, which marks a
                        // new right, and refreshes once the modal calls back.
                        Write(Url.DefaultAction("EditNodeSecurityRight", "Node"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { id: 0, personId: personId, roleId: roleId }, function () {\r\n                refreshGrid();\r\n            });\r\n        }\r\n\r\n        function editRight() {\r\n            var selectedIds = gridSettings.GetSelectedProperties(\'intUserNodeRightId\');\r\n            if (selectedIds.length === 1) {\r\n                ShowModalWindow(\'");
#nullable restore
#line 55 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                            // editRight runs only when exactly one row is selected; zero or
                            // several selected rows do nothing.
                            Write(Url.DefaultAction("EditNodeSecurityRight", "Node"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { id: selectedIds[0], personId: personId, roleId: roleId }, function () {\r\n                    refreshGrid();\r\n                });\r\n            }\r\n        }\r\n\r\n        function deleteRight() {\r\n            var selectedIds = gridSettings.GetSelectedProperties(\'intUserNodeRightId\');\r\n            var text = Localization[\'WarningRemoveSelectedItems\'];\r\n            ShowModalDialog([\r\n                    DialogButtonFactory.Destructive({ text: Localization.Remove2 }),\r\n                    DialogButtonFactory.CancelDestructive()\r\n                ], text, Localization[\'Warning\'], function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    if (selectedIds.length > 0)\r\n                        $.post(\"");
#nullable restore
#line 67 "C:\Projekty\MIMEREX2\MimerexWebApp\Views\Node\NodeSecurity.cshtml"
                         // The confirm dialog opens even with nothing selected. The post is sent
                         // only after the destructive button is chosen and at least one id is
                         // selected.
                         Write(Url.DefaultAction("DeleteNodeSecurityRight", "Node"));

#line default
#line hidden
#nullable disable
                // The ids are posted as one comma-separated string, so rows 3 and 7 give "3, 7".
                // Double-clicking a row calls editRight, and the three functions are published on
                // window.nodeSecurityHelper for code outside this script.
                WriteLiteral("\", { ids: selectedIds.join(\", \") }, function (data) {\r\n                            refreshGrid();\r\n                        });\r\n                }\r\n            });\r\n        }\r\n\r\n        gridSettings.$grid.on(\'dblclickRow\', function (e, key, data) {\r\n            editRight();\r\n        });\r\n\r\n        window.nodeSecurityHelper = {\r\n            addRight: addRight,\r\n            editRight: editRight,\r\n            deleteRight: deleteRight\r\n        };\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled by the Razor page activator before ExecuteAsync runs; Url
        /// builds the action links and Html the form helpers used above.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<MimerexMvc.Models.Nodes.NodeSecurityModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
