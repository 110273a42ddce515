/*
 * Renders the member list of one role as an admin form page, either as a full page or as a popup.
 * ExecuteAsync sets the layout and title, adds a page title bar outside popup mode, shows
 * Model.Grid through the "Grid" display template, and defines a "scripts" section. That script
 * wires the grid's toolbar to member deletion, which posts to DeleteMembers, and to member
 * addition, which opens AddMembers in a modal window. After either change it refreshes the grid
 * and, where possible, the opener window. The tag-helper fields are shared state that is valid
 * only between a scope's Begin and End calls.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Group_Members), @"mvc.1.0.view", @"/Views/Group/Members.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using System;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Rendering;
    
#nullable restore
#line 1 "/Views/Group/Members.cshtml"
using Mimerex.WebApp.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/Views/Group/Members.cshtml"
using Mimerex.WebApp.Models.Groups;

#line default
#line hidden
#nullable disable
    
    // Each attribute pairs a SHA-256 digest with one of the two .cshtml sources this page depends
    // on, the view itself and _ViewImports.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"a184e28795b78f6a17f0effa41fe4b43780d4452d591fcbf0ec18b9c66917029", @"/Views/Group/Members.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Group/Members.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Group_Members : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.GroupMembersModel>
    #nullable disable
    {
        /// <summary>
        /// Holds the context of the tag helper element being rendered now; Begin sets it and End
        /// puts back the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs every tag helper added to the current execution context, in one RunAsync call per
        /// element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Starts as null because a field initializer cannot refer to instance methods such as
        /// StartTagHelperWritingScope, so the manager is built on first use instead.
        /// </summary>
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
        /// <summary>
        /// Reassigned with a new Text instance for each mimerex-text element, so no state carries
        /// over between elements.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        /// <summary>
        /// Writes output in source order, and the layout and ViewBag.Title are assigned before
        /// anything reads them. The title bar and the layout both use the title.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 6 "/Views/Group/Members.cshtml"
            
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    // If Model.Role.sRole is "Admins", the title becomes "Admins - " followed by the localized
    // Members text.
    ViewBag.Title = Model.Role.sRole + " - " + Localization.Members;
    // A non-null ViewBag.isPopup wins even when it is false. Only without it is the "Popup"
    // parameter checked, and that value must equal "True" exactly as GetParam returns it, so
    // "true" gives false.
    bool isPopup = ViewBag.isPopup != null ? ViewBag.isPopup : ViewContext.HttpContext.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 11 "/Views/Group/Members.cshtml"
     // In popup mode the page title bar is left out and only the grid and scripts are rendered.
     if (!isPopup)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            // Opens a tag helper scope for the element; the lambda is its child content and writes
            // the title text.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a184e28795b78f6a17f0effa41fe4b43780d4452d591fcbf0ec18b9c669170294614", async() => {
#nullable restore
#line 13 "/Views/Group/Members.cshtml"
                                       Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // The intent is set on the helper and also recorded as an attribute, so the helper's
            // output can keep it as intent="...".
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper left the content alone, the child content lambda runs here to supply
            // it.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closing the scope is needed so that a later element does not reuse this context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 15 "/Views/Group/Members.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 17 "/Views/Group/Members.cshtml"
// handleCommands lets the grid route its toolbar commands to the MimerexCommandHandler defined in
// the scripts section.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { mode = "handleCommands", handleCommands = true, fullSize = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // Only defines the section; the layout decides where the script block appears when it
            // renders "scripts".
            DefineSection("scripts", async() => {
                WriteLiteral(@"
    <script>
        var gridSettings = new GridSettings($('#");
#nullable restore
#line 44 "/Views/Group/Members.cshtml"
                                          Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("\'));\r\n        var allowEdit = \'");
#nullable restore
#line 45 "/Views/Group/Members.cshtml"
                    // AllowEdit goes into a quoted JavaScript string, so the client gets text, not
                    // a boolean, and passes that text on as param1.
                    Write(Model.AllowEdit);

#line default
#line hidden
#nullable disable
                // The command type depends only on whether any rows are selected: zero rows give
                // 1013, and one or more give 1019.
                WriteLiteral("\';\r\n\r\n        var commandHandler = new MimerexCommandHandler({\r\n            $gr" +
                    "id: gridSettings.$grid,\r\n            getCommandType: function (selectedRows" +
                    ") {\r\n                if (selectedRows.length == 0) {\r\n                    " +
                    "return { type: 1013, param1: allowEdit, param2: null };\r\n                }\r" +
                    "\n                else {\r\n                    return { type: 1019, param1: allo" +
                    "wEdit, param2: null };\r\n                }\r\n            }\r\n        });\r\n\r\n  " +
                    "      function deleteMember() {\r\n            var grid = $(\'#");
#nullable restore
#line 62 "/Views/Group/Members.cshtml"
                                              Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                // Selected rows are those with the "highlight" class. A row with a null
                // iRolePersonId is a role membership and adds its iRoleRoleId; any other row adds
                // its iRolePersonId. For example, rows with person ids 5 and 9 plus role id 3 send
                // personsIds "5, 9" and rolesIds "3". Nothing is posted unless the destructive
                // button is chosen.
                WriteLiteral(@"');
            var items = grid.find("".highlight"");
            var personRole = [];
            var roleRole = [];
            $.each(items, function (index,item) {
                var rowData = $(item).data('row');
                if(rowData.iRolePersonId == null)
                    roleRole.push(rowData.iRoleRoleId);
                else
                    personRole.push(rowData.iRolePersonId);
            });

            var deleteGroup = Localization.RemoveSelectedMembers;
            ShowModalDialog([
                DialogButtonFactory.Destructive({ text: Localization.Remove2 }),
                DialogButtonFactory.CancelDestructive()
            ], deleteGroup , Localization['Warning'], function (result) {
                if (result === DialogButtons.Destructive) {
                    $.post(""");
#nullable restore
#line 82 "/Views/Group/Members.cshtml"
                       Write(Url.DefaultAction("DeleteMembers", "Group"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", {roleId: \'");
#nullable restore
#line 82 "/Views/Group/Members.cshtml"
                                                                                Write(Model.Role.iRoleId);

#line default
#line hidden
#nullable disable
                // A falsy server answer shows the access-denied dialog. The grid refreshes after
                // every answer, denied or not.
                WriteLiteral("\', rolesIds: roleRole.join(\", \"), personsIds: personRole.join(\", \")}, functi" +
                    @"on(resultInner) {
                        if (!resultInner) {
                            ShowModalDialog([DialogButtonFactory.Confirm()], Localization.AccessDeniedRemoveGroupsOrUsers, Localization['Warning'], function () {
                            });
                        }
                        refreshGrid();
                    });
                }
            });
        }

        function addMember() {
            ShowModalWindow('");
#nullable restore
#line 94 "/Views/Group/Members.cshtml"
                       Write(Url.DefaultAction("AddMembers", "Group"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { roleId: \'");
#nullable restore
#line 94 "/Views/Group/Members.cshtml"
                                                                               Write(Model.Role.iRoleId);

#line default
#line hidden
#nullable disable
                // The grid refreshes in the callback passed to ShowModalWindow, which runs after
                // the add-members window, so new members show.
                WriteLiteral("\' },function() {\r\n                refreshGrid();\r\n            });\r\n        " +
                    "}\r\n\r\n        function refreshGrid() {\r\n            $(\'#");
#nullable restore
#line 99 "/Views/Group/Members.cshtml"
                          Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                // Besides this grid, a non-mobile page with an opener refreshes the opener's
                // person list grid if it has one. Failing that it refreshes the role list grid,
                // and with neither it reloads the opener page.
                WriteLiteral("\').alvaogrid(\'refresh\');\r\n            if (LAYOUT_GLOBAL.device.mobileDeviceO" +
                    @"rOA == false && openerExists()) {
                if (window.opener.$('#Hd-PersonListCtrl').length > 0) {
                    window.opener.$('#Hd-PersonListCtrl').alvaogrid('refresh');
                } else if (window.opener.$('#Hd-RoleListCtrl').length > 0) {
                    window.opener.$('#Hd-RoleListCtrl').alvaogrid('refresh');
                } else {
                    window.opener.location.reload();
                }
            }
        };
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled by the Razor page activator before ExecuteAsync runs;
        /// default! only silences nullable warnings until then. Url builds the DeleteMembers and
        /// AddMembers addresses.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.GroupMembersModel> Html { get; private set; } = default!;
    }
}
