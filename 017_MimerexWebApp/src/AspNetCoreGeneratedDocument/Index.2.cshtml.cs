/*
 * Renders the admin users list: ExecuteAsync sets the title and admin layout, shows Model.grid
 * through the "Grid" display template, and defines a "scripts" section. That script builds one
 * gridSettings object from the grid's SafeName, and every function shares it. They read
 * highlighted rows, post their ids to the Users actions Hide, Show and RemoveOrRecover, and
 * refresh the grid afterwards. The script also chooses command types for a MimerexCommandHandler
 * and opens or closes the detail panel or an edit popup on grid events. Url.DefaultAction resolves
 * all server URLs during rendering.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Users_Index), @"mvc.1.0.view", @"/Views/Users/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Resources;
    using static Mimerex.WebApp.Resources.Localization;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Models.Users;
#line 1 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using Mimerex.WebApp;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Resources;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using static Mimerex.WebApp.Resources.Localization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\dev\mimerex\MimerexSource\Views\_ViewImports.cshtml"
using Mimerex.WebApp.Models;

#line default
#line hidden
#nullable disable
    
    #line default
    #line hidden
    
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"64276449f510b42636baef15bce690f7278138aecfea00fdce29202dd815475b", @"/Views/Users/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Users/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Users_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.Users.UsersModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line (2,2)-(3,1) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"

    // Users is not the model here; it resolves through the using static import of Localization.
    ViewBag.Title = Users;
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (5,2)-(5,116) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
// The anonymous object's properties become ViewData entries for the Grid template only, for
// example CommandHandler = "handleCommands" and FullTextSearchEnabled = true. The template decides
// what they do.
Write(Html.DisplayFor(m => m.grid, "Grid", new { CommandHandler = "handleCommands", handleCommands = true, SetUserStructureEnabled = false, FullTextSearchEnabled = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\r\n");
            // The lambda runs when the layout calls RenderSection for "scripts", not at this
            // point. If the layout never renders a defined section, MVC throws when the page
            // finishes.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script language=\"javascript\">\r\n        var gridSettings = new GridSettings($(\'#");
#nullable restore
#line (8,50)-(8,67) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                                         // SafeName is written HTML-encoded inside a jQuery id
                                         // selector. Every function below reaches the grid through
                                         // the gridSettings.$grid built from it.
                                         Write(Model.grid.SafeName);

#line default
#line hidden
#nullable disable
                // hideMultipleUsers keeps only highlighted rows whose PersonBehaviorId is exactly
                // 1; the strict === skips the string "1". It posts their ids comma-joined, so rows
                // 5 and 9 send ids "5,9". With no qualifying row it still posts an empty string,
                // then refreshes the grid when the post succeeds.
                WriteLiteral(@"'));
        function hideMultipleUsers() {
            var rows = gridSettings.$grid.find("".highlight"");
            var jsonData;
            var usersIds = [];
            $.each(rows, function (index, item) {
                jsonData = $(item).data('row');
                if (jsonData.PersonBehaviorId === 1) {
                    usersIds.push(jsonData.iPersonId);
                }
            });

            $.post(""");
#nullable restore
#line (20,21)-(20,67) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
             // Resolved on the server for the Hide action of Users and placed between the quotes
             // of the JavaScript string.
             Write(Url.DefaultAction("Hide", "Users"));

#line default
#line hidden
#nullable disable
                // showMultipleUsers repeats the same row filter and id joining. It differs only in
                // posting to the Show action.
                WriteLiteral("\", { \'ids\': usersIds.join() }, function () {\r\n                gridSettings.$grid.alvaogrid(\'refresh\');\r\n            });\r\n        }\r\n\r\n        function showMultipleUsers() {\r\n            var rows = gridSettings.$grid.find(\".highlight\");\r\n            var jsonData;\r\n            var usersIds = [];\r\n            $.each(rows, function (index, item) {\r\n                jsonData = $(item).data(\'row\');\r\n                if (jsonData.PersonBehaviorId === 1) {\r\n                    usersIds.push(jsonData.iPersonId);\r\n                }\r\n            });\r\n\r\n            $.post(\"");
#nullable restore
#line (37,21)-(37,67) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
             Write(Url.DefaultAction("Show", "Users"));

#line default
#line hidden
#nullable disable
                // deleteOrRecoverMultipleUsers does not filter on PersonBehaviorId, so every
                // highlighted row is sent. With remove true it first shows a confirmation dialog
                // and posts only if the Destructive button was chosen. With remove false it posts
                // at once.
                WriteLiteral(@""", { 'ids': usersIds.join() }, function () {
                gridSettings.$grid.alvaogrid('refresh');
            });
        }

        function deleteOrRecoverMultipleUsers(remove) {
            var rows = gridSettings.$grid.find("".highlight"");
            var jsonData;
            var usersIds = [];
            $.each(rows, function (index, item) {
                jsonData = $(item).data('row');
                usersIds.push(jsonData.iPersonId);
            });
            if (remove) {
                ShowModalDialog([
                    DialogButtonFactory.Destructive(),
                    DialogButtonFactory.CancelDestructive()
                ], Localization.DeleteNote, Localization['Warning'], function (result, params) {
                    if (result === DialogButtons.Destructive) {
                        $.post(""");
#nullable restore
#line (58,32)-(58,87) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                         // Both branches post to RemoveOrRecover; only the 'remove' flag tells the
                         // action which of the two to do.
                         Write(Url.DefaultAction("RemoveOrRecover", "Users"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", { \'ids\': usersIds.join(), \'remove\': true }, function () {\r\n                            gridSettings.$grid.alvaogrid(\'refresh\');\r\n                        });\r\n                    }\r\n                });\r\n            } else {\r\n                $.post(\"");
#nullable restore
#line (64,25)-(64,80) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                 Write(Url.DefaultAction("RemoveOrRecover", "Users"));

#line default
#line hidden
#nullable disable
                // getSingleUserCommandType packs bHidden, dPersonRemoved, PersonBehaviorId,
                // sPersonAdGuid and canSetPassword, in that order, into a comma-joined param2 that
                // is read by position. Because && binds tighter than ||, canSetPassword is true
                // for a non-App row without an AD guid, or an App row with both Aad ids null.
                // getCommandType returns type 1000 for no rows, 1001 for one, and 1002 for
                // several, with counts coded 1 all, 2 some, 0 none. For example, 3 rows with 2
                // hidden give param1 2. numberRemoved counts rows whose dPersonRemoved is null.
                WriteLiteral("\", { \'ids\': usersIds.join(), \'remove\': false }, function () {\r\n                    gridSettings.$grid.alvaogrid(\'refresh\');\r\n                });\r\n            }\r\n        }\r\n\r\n        function getSingleUserCommandType(rowData) {\r\n            var params = [];\r\n            params.push(rowData.bHidden);\r\n            params.push(rowData.dPersonRemoved);\r\n            params.push(rowData.PersonBehaviorId);\r\n            params.push(rowData.sPersonAdGuid);\r\n            let canSetPassword = !rowData.App && rowData.sPersonAdGuid == null || rowData.App && rowData.AadAppClientId == null && rowData.AadAppTenantId == null;\r\n            params.push(canSetPassword);\r\n            return {type: 1001, param1: rowData.iPersonId, param2: params.join()};\r\n        }\r\n\r\n        var commandHandler = new MimerexCommandHandler({\r\n            $grid: gridSettings.$grid,\r\n            getCommandType: function (selectedRows) {\r\n                var numberHidden = 0;\r\n                var numberRemoved = 0;\r\n                if(selectedRows.length == 1 ) {\r\n                    return getSingleUserCommandType(selectedRows[0].rowData);\r\n                }\r\n                else if (selectedRows.length == 0) {\r\n                    return {type: 1000};\r\n                }\r\n                else {\r\n                    $.each(selectedRows, function (index, item) {\r\n                        jsonData = item.rowData;\r\n                        numberHidden += jsonData.bHidden;\r\n                        numberRemoved += jsonData.dPersonRemoved == null ? 1 : 0;\r\n                    });\r\n                    if (selectedRows.length == numberHidden)\r\n                        numberHidden = 1;\r\n                    else if (numberHidden < selectedRows.length && numberHidden != 0)\r\n                        numberHidden = 2;\r\n                    if (selectedRows.length == numberRemoved)\r\n                        numberRemoved = 1;\r\n                    else if (numberRemoved < selectedRows.length && numberRemoved != 0) numberRemoved = 2;\r\n\r\n                    return {type: 1002, param1: numberHidden, param2: numberRemoved};\r\n                }\r\n            }\r\n        });\r\n\r\n        gridSettings.$grid.on(\'highlight\', function (e, key, data, checkBoxUsed) {\r\n            var options = {\r\n                detailUrl: CreateUrl(\'");
#nullable restore
#line (105,38)-(105,88) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                                 // The detail panel loads from the GetDetail action, with the
                                 // highlighted key passed to CreateUrl as userId.
                                 Write(Url.DefaultAction("GetDetail", "Users"));

#line default
#line hidden
#nullable disable
                WriteLiteral("/\', { userId: key }, false),\r\n                newPageUrl: CreateUrl(\'");
#nullable restore
#line (106,39)-(106,83) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                                 // The full-page link targets the Index action of the User
                                 // controller and passes the key as Id.
                                 Write(Url.DefaultAction("Index", "User"));

#line default
#line hidden
#nullable disable
                // On highlight, the detail panel opens only for PersonBehaviorId 1 and closes for
                // any other row. On unhighlight it closes unless showDetail is exactly true, in
                // which case it reopens with options built from that event's key.
                WriteLiteral("/\', { Id: key }, false),\r\n                gridSettings: gridSettings,\r\n                checkBoxUsed: checkBoxUsed\r\n            };\r\n\r\n            if (data.PersonBehaviorId === 1) {\r\n                $(\'.layout_body_detail\').detail(null, options);\r\n            }\r\n            else {\r\n                $(\'.layout_body_detail\').detail(\'close\', null);\r\n            }\r\n        });\r\n\r\n        gridSettings.$grid.on(\'unhighlight\', function (e, key, data, checkBoxUsed, showDetail) {\r\n            if(showDetail != true){\r\n                $(\'.layout_body_detail\').detail(\'close\', true);\r\n            }else{\r\n                var options = {\r\n                    detailUrl: CreateUrl(\'");
#nullable restore
#line (122,42)-(122,92) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                                     // Rebuilds the same two URLs as the highlight handler,
                                     // because each handler builds its own local options object.
                                     Write(Url.DefaultAction("GetDetail", "Users"));

#line default
#line hidden
#nullable disable
                WriteLiteral("/\', { userId: key }, false),\r\n                    newPageUrl: CreateUrl(\'");
#nullable restore
#line (123,43)-(123,87) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                                     Write(Url.DefaultAction("Index", "User"));

#line default
#line hidden
#nullable disable
                // unhighlightMultiSelect passes hideDetail straight to the panel's close call.
                // dblclickRow opens the edit popup only for PersonBehaviorId 1, using the row's
                // iPersonId rather than the event key.
                WriteLiteral("/\', { Id: key }, false),\r\n                    gridSettings: gridSettings,\r\n                    checkBoxUsed: checkBoxUsed\r\n                };\r\n                $(\'.layout_body_detail\').detail(null, options)\r\n            }\r\n        });\r\n\r\n        gridSettings.$grid.on(\'unhighlightMultiSelect\', function (e, hideDetail) {\r\n            $(\'.layout_body_detail\').detail(\'close\', hideDetail);\r\n        });\r\n\r\n        gridSettings.$grid.on(\'dblclickRow\', function (e, key, data) {\r\n            if (data.PersonBehaviorId === 1) {\r\n                openPopup(event, CreateUrl(\'");
#nullable restore
#line (141,47)-(141,93) "C:\dev\mimerex\MimerexSource\Views\Users\Index.cshtml"
                                 // Targets the Edit action of User; the popup URL receives the
                                 // double-clicked row's id.
                                 Write(Url.DefaultAction("Edit", "User"));

#line default
#line hidden
#nullable disable
                // userSelectRow registers its one-time gridLoadCompleted handler before calling
                // refresh, so the highlight is applied to the reloaded rows. Reversing the two
                // could miss the event and highlight rows that are about to be replaced.
                WriteLiteral(@"/', { id: data.iPersonId }), false);
            }
        });
        function userSelectRow(id) {
            gridSettings.$grid.one('gridLoadCompleted', function () {
                gridSettings.$grid.alvaogrid('highlightNoCheck', id);
            });
            gridSettings.$grid.alvaogrid('refresh');
        }
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator assigns these before ExecuteAsync. Url supplies every action URL in
        /// the script, and the typed Html helper serves the DisplayFor call.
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
        public IHtmlHelper<Mimerex.WebApp.Models.Users.UsersModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
