/*
 * Renders a rights list page typed to RightsModel, which lists one person's or one role's rights.
 * ExecuteAsync sets the shared admin-forms layout and a title built from the model. It shows a
 * title block unless a Popup request parameter equals "True". It then renders the model's grid
 * through the "Grid" display template and defines a "scripts" section. That section's browser
 * script turns grid selections into commands and posts create and delete requests to Rights
 * actions, whose URLs are resolved on the server. The tag-helper fields hold render state, so tag
 * output is built between paired Begin and End calls on the scope manager.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Rights_Index), @"mvc.1.0.view", @"/Views/Rights/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line 1 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\_ViewImports.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
#nullable restore
#line 1 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
using Mimerex.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
    // The checksums and identifier tie this class to the view path /Views/Rights/Index.cshtml,
    // which the assembly-level attribute above registers so the view engine can find it by path.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"a793f4ea0d378ac0bc1e029b5804c61105f5b0a97a87f9c5d45fe180a6567e8f", @"/Views/Rights/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Rights/Index.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Rights_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Rights.RightsModel>
    #nullable disable
    {
        /// <summary>
        /// Holds the context of the tag helper being rendered; Begin replaces it with a new one and
        /// End restores the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Starts out null and is created on first use by the property below.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built lazily with the page's StartTagHelperWritingScope and EndTagHelperWritingScope, so
        /// a tag's child content is buffered for the helper instead of going straight to the
        /// response.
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
        /// Refilled with a fresh instance from CreateTagHelper each time the title tag is rendered,
        /// so no helper state carries over between tags.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
  
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    // The title is the model name, a separator and a localized label; a model named "Sales" gives
    // "Sales - " followed by that label. The same ViewBag value is written again inside the title
    // tag below.
    ViewBag.Title = Model.Name + " - " + Localization.ServiceTeamRoles;
    // String == is ordinal and case-sensitive, so only the exact value "True" marks a popup. A
    // null, a missing value or a lowercase "true" leaves isInPopup false, and the title block is
    // shown.
    bool isInPopup = Context.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 8 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
 if(!isInPopup)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            // Opens a scope for the title tag with both start and end tags. The lambda is the
            // child content, which writes ViewBag.Title when the helper or the runtime asks for
            // it.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a793f4ea0d378ac0bc1e029b5804c61105f5b0a97a87f9c5d45fe180a6567e8f4665", async() => {
#nullable restore
#line 10 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // The helper gets the pageTitle intent, and the same value is also recorded as an
            // "intent" attribute on the tag in double quotes.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper did not replace the content itself, the child content is run here so
            // the title text is still rendered inside the tag.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must pair with the Begin above; skipping it would leave later tags nested in the
            // title's scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 12 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 14 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
Write(Html.DisplayFor(m => m.grid, "Grid", new { commandHandler = "handleCommands", handleCommands = true, isAutoGenPopup = false, isListInPopup = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // Only records the section. Its markup is written where the layout renders the
            // "scripts" section, not at this point in the body.
            DefineSection("scripts", async() => {
                // getCommandType chooses a command from the number of selected rows. One row gives
                // a type carrying that row's right id and role. No rows gives another type with
                // both parameters null. Several rows give a third type whose first parameter is 1
                // if any selected row has a non-null strRole and 0 otherwise.
                WriteLiteral(@"
    <script language=""javascript"">
        var userType = 2;
        var roleType = 3;
        var gridSettings = new GridSettings($('#Hd-PersonSectionRightsListCtrl'));

        var commandHandler = new MimerexCommandHandler({
            $grid: gridSettings.$grid,
            getCommandType: function (selectedRows) {
                if (selectedRows.length == 1) {
                    var jsonData = selectedRows[0].rowData;
                    return { type: 1016, param1: jsonData.iHdSectionRightsId, param2: jsonData.strRole };
                }
                else if (selectedRows.length == 0) {
                    return { type: 1015, param1: null, param2: null };
                }
                else {
                    var isInherit = 0;
                    $.each(selectedRows, function (index, item) {
                        if (item.rowData.strRole != null) isInherit = 1;
                    });
                    return { type: 1017, param1: isInherit, param2: null };
       ");
                // removeUserOrRoleRight asks for confirmation in a destructive-style dialog. Only
                // when the destructive button is chosen does it post the rightId to the
                // DeleteRight URL below; the grid refreshes after the post succeeds.
                WriteLiteral("         }\r\n            }\r\n        });\r\n\r\n        function removeUserOrRoleRight(rightId){\r\n            ShowModalDialog([\r\n                        DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                        DialogButtonFactory.CancelDestructive()\r\n                    ], Localization.DeleteSectionRight, Localization[\'Warning\'], function (result, params) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(\"");
#nullable restore
#line 47 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                      Write(Url.DefaultAction("DeleteRight", "Rights"));

#line default
#line hidden
#nullable disable
                // removeMultipleRights reads the right id from every highlighted grid row and
                // joins the ids with commas, so ids 4 and 9 become "4,9". That string goes to the
                // dialog as its params.rights value and is posted as rightsIds once the user
                // confirms.
                WriteLiteral("\", { \'rightId\': rightId }, function () {\r\n                        refreshGrid();\r\n                    });\r\n                }\r\n            });\r\n        }\r\n\r\n        function removeMultipleRights() {\r\n            var rows = gridSettings.$grid.find(\".highlight\");\r\n\r\n            var jsonData;\r\n            var selectedRightsIds = [];\r\n            $.each(rows, function (index, item) {\r\n                jsonData = $(item).data(\'row\');\r\n                selectedRightsIds.push(jsonData.iHdSectionRightsId);\r\n            })\r\n            ShowModalDialog([\r\n                        DialogButtonFactory.Destructive({ text: Localization[\'Remove2\'] }),\r\n                        DialogButtonFactory.CancelDestructive()\r\n                    ], Localization.DeleteSectionRight, Localization[\'Warning\'], function (result, params) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.post(\"");
#nullable restore
#line 65 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                      Write(Url.DefaultAction("DeleteMultipleRights", "Rights"));

#line default
#line hidden
#nullable disable
                // createUserOrRoleRight opens the CreateRight page in a modal window and passes
                // refreshGrid as the callback.
                WriteLiteral("\", { \'rightsIds\': params.rights }, function () {\r\n                        refreshGrid();\r\n                    });\r\n                }\r\n            }, { rights: selectedRightsIds.join() });\r\n        }\r\n\r\n\r\n        function createUserOrRoleRight(){\r\n            ShowModalWindow(\'");
#nullable restore
#line 72 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                        Write(Url.DefaultAction("CreateRight", "Rights"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', {id: ");
#nullable restore
#line 72 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                                                                                                        // The server writes only raw numbers here, so the
                                                                                                        // ternaries run in the browser. With PersonId 0 and
                                                                                                        // RoleId 7, the script reads "id: 0 != 0 ? 0 : 7,
                                                                                                        // type: 0 != 0 ? userType : roleType", which sends
                                                                                                        // id 7 with the role type 3. Any nonzero PersonId
                                                                                                        // sends that id with the user type 2.
                                                                                                        Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                WriteLiteral(" != 0 ? ");
#nullable restore
#line 72 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                                                                                                                    Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                WriteLiteral(" : ");
#nullable restore
#line 72 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                                                                                                                                     Write(Model.RoleId);

#line default
#line hidden
#nullable disable
                WriteLiteral(", type: ");
#nullable restore
#line 72 "C:\Work\Mimerex_internal\Mimerex-master\WebApp\Views\Rights\Index.cshtml"
                                                                                                                                                            Write(Model.PersonId);

#line default
#line hidden
#nullable disable
                // refreshGrid reloads this page's rights grid. On a non-mobile device with an
                // opener window, it also refreshes the opener's person list or role list grid,
                // whichever is present. If neither is present, it reloads the opener page.
                WriteLiteral(" != 0 ? userType : roleType}, refreshGrid);\r\n        }\r\n\r\n        function refreshGrid() {\r\n            $(\'#Hd-PersonSectionRightsListCtrl\').alvaogrid(\'refresh\');\r\n\t\t\tif (LAYOUT_GLOBAL.device.mobileDeviceOrOA == false && openerExists()) {\r\n\t\t\t\tif (window.opener.$(\'#Hd-PersonListCtrl\').length > 0) {\r\n\t\t\t\t\twindow.opener.$(\'#Hd-PersonListCtrl\').alvaogrid(\'refresh\');\r\n\t\t\t\t} else if (window.opener.$(\'#Hd-RoleListCtrl\').length > 0) {\r\n\t\t\t\t\twindow.opener.$(\'#Hd-RoleListCtrl\').alvaogrid(\'refresh\');\r\n\t\t\t\t} else {\r\n\t\t\t\t\twindow.opener.location.reload();\r\n\t\t\t\t}\r\n            }            \r\n        };\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected helpers start at default and are set by the view activator before
        /// ExecuteAsync runs. Url, for example, resolves the Rights action URLs that the script
        /// uses.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.Rights.RightsModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
