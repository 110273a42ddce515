/*
 * Renders the groups admin page. It sets the title and the admin layout, then draws the model's
 * grid through the "Grid" display template with add, edit and delete turned on. It also fills the
 * layout's "scripts" section with client code for that grid. The script finds the grid by its safe
 * name and connects it to a command handler, a detail pane and a delete routine. Group controller
 * URLs are written into the script at render time.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Groups_Index), @"mvc.1.0.view", @"/Views/Groups/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"79c93b60c09b09e0a197c31e3fe342bb1b5e3cf5565b5925a5a7991df3a63c82", @"/Views/Groups/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Groups/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Groups_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.GroupsModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#line 21 "Views/Groups/Index.cshtml"
  
    ViewBag.Title = Localization.Groups;
    // The layout named here has to render the "scripts" section defined below, because Razor
    // treats a defined section that is never rendered as an error.
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

#line default
#line hidden
            WriteLiteral("\r\n");
#line 24 "Views/Groups/Index.cshtml"
// The anonymous object becomes extra view data for the "Grid" template. AddItem is the string
// "handle", EditItem and DeleteItem are flags, and that template decides how each is read.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { AddItem = "handle", EditItem = true, DeleteItem = true }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral(@"
	<script>
		var gridSettings = new GridSettings($('#");
#line 41 "Views/Groups/Index.cshtml"
			                     // The safe name goes straight into a quoted jQuery id selector.
			                     // Every handler below reaches the grid through
			                     // gridSettings.$grid, which is built from it.
			                     Write(Model.Grid.SafeName);

#line default
#line hidden
                // The command type is the same for any selection, and only param1 changes: the
                // role id for one selected row, 0 for none and -1 for several. For example, rows
                // with iRoleId 7 and 9 give -1. deleteGroup takes the highlighted rows before the
                // dialog opens and only walks them on the destructive choice.
                WriteLiteral(@"'));

		var commandHandler = new MimerexCommandHandler({
			$grid: gridSettings.$grid,
			getCommandType: function (selectedRows) {
				if (selectedRows.length == 1) {
					return { type: 1011, param1: selectedRows[0].rowData.iRoleId, param2: null };
				}
				if (selectedRows.length == 0) {
					return { type: 1011, param1: 0, param2: null };
				}
				return { type: 1011, param1: -1, param2: null };
			}
		});

		function deleteGroup() {
			var ids = [];
			var items = gridSettings.$grid.find("".highlight"");

			var notDeletedSystemRole = false;
			var notDeletedUsedRole = false;
			var roleEveryone = false;
			var canDeleteAdministratorGroup = true;

			ShowModalDialog([
				DialogButtonFactory.Destructive(),
				DialogButtonFactory.CancelDestructive()
			], Localization.DeleteGroup, Localization['Warning'], function (result) {
				if (result === DialogButtons.Destructive) {
					$.each(items, function (ind");
                // Returning true inside $.each moves on to the next row. A row whose
                // RoleBehaviorId is not 1 is skipped and flagged. A bRoleEveryone row shows its
                // own warning and sets roleEveryone, which later blocks doRestOfDeletingGroup for
                // the whole batch, other rows included.
                WriteLiteral(@"ex, item) {
						var rowData = $(item).data('row');
						if (rowData.RoleBehaviorId != 1) {
							notDeletedSystemRole = true;
							return true;
						}
						if (rowData.bRoleEveryone == 1) {
							roleEveryone = true;
							ShowModalDialog([DialogButtonFactory.Confirm()], Localization.RoleEveryoneCannotBeDeleted, Localization['Warning']);
							return true;
						}
						$.ajax({
							type: 'POST',
							url: '");
#line 68 "Views/Groups/Index.cshtml"
                                          // Both checks use async: false, so each row's answers
                                          // arrive before the loop continues. This is why ids is
                                          // complete when it is joined after the loop.
                                          Write(Url.DefaultAction("CanBeDeleted", "Group"));

#line default
#line hidden
                WriteLiteral(@"',
							data: { id: rowData.iRoleId },
							async: false,
							success: function (canDelete) {
								if (!canDelete) {
									notDeletedUsedRole = true;
								} else {
									$.ajax({
										type: 'POST',
										url: '");
#line 77 "Views/Groups/Index.cshtml"
                                                      // This check runs only after CanBeDeleted returns
                                                      // true, and an id is pushed only when both checks
                                                      // pass. For example, if rows 3 and 5 pass, the ids
                                                      // string is "3, 5".
                                                      Write(Url.DefaultAction("CanManipulateWithGroups", "Group"));

#line default
#line hidden
                WriteLiteral(@"',
										data: { roleId: rowData.iRoleId },
										async: false,
										success: function (canManipulate) {
											if (!canManipulate) {
												canDeleteAdministratorGroup = false;
											} else {
												ids.push(rowData.iRoleId);
											}
										}
									});
								}
							}
						});
					});
					if (!roleEveryone)
						doRestOfDeletingGroup(notDeletedSystemRole, canDeleteAdministratorGroup, notDeletedUsedRole, ids.join("", ""), false);
				}
			});
		}

		gridSettings.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
			var options = {
				detailUrl: CreateUrl('");
#line 105 "Views/Groups/Index.cshtml"
                                         // Each URL is the action path plus a slash, and CreateUrl
                                         // then adds the highlighted key as id.
                                         Write(Url.DefaultAction("Detail", "Group"));

#line default
#line hidden
                WriteLiteral("/\', { id: key }, false),\r\n\t\t\t\tnewPageUrl: CreateUrl(\'");
#line 106 "Views/Groups/Index.cshtml"
                                          Write(Url.DefaultAction("Index", "Group"));

#line default
#line hidden
                WriteLiteral(@"/', { Id: key }, false),
				gridSettings: gridSettings,
				checkBoxUsed: checkBoxUsed
			};

			$('.layout_body_detail').detail(null, options);
		});

		gridSettings.$grid.on('unhighlight', function (e, key, data, checkBoxUsed, showDetail) {
			if (showDetail != true) {
				$('.layout_body_detail').detail('close', true);
			} else {
				var options = {
					detailUrl: CreateUrl('");
#line 118 "Views/Groups/Index.cshtml"
                                         // Unhighlighting closes the pane unless showDetail is
                                         // true. In that case the pane reopens for the key with
                                         // the same options as on highlight, so both handlers
                                         // should be changed together.
                                         Write(Url.DefaultAction("Detail", "Group"));

#line default
#line hidden
                WriteLiteral("/\', { id: key }, false),\r\n\t\t\t\t\tnewPageUrl: CreateUrl(\'");
#line 119 "Views/Groups/Index.cshtml"
                                              Write(Url.DefaultAction("Index", "Group"));

#line default
#line hidden
                WriteLiteral(@"/', { Id: key }, false),
					gridSettings: gridSettings,
					checkBoxUsed: checkBoxUsed
				};

				$('.layout_body_detail').detail(null, options);
			}
		});

		gridSettings.$grid.on('unhighlightMultiSelect', function (e, hideDetail) {
			$('.layout_body_detail').detail('close', hideDetail);
		});

		gridSettings.$grid.on('dblclickRow', function (e, key, data) {
			gridSettings.$grid.alvaogrid('editOnDblClick', '");
#line 134 "Views/Groups/Index.cshtml"
                                                  // Editing passes the row data's iRoleId as the id
                                                  // parameter, not the event's key.
                                                  Write(Url.DefaultAction("Edit", "Group"));

#line default
#line hidden
                // groupSelectRow binds a one-time gridLoadCompleted handler before calling
                // refresh, so the highlight is applied to the reloaded rows.
                WriteLiteral("\', [{ \'paramName\': \'id\', \'value\': data.iRoleId }]);\r\n\t\t});\r\n\r\n\t\tfunction groupSelectRow(id) {\r\n\t\t\tgridSettings.$grid.one(\'gridLoadCompleted\', function () {\r\n\t\t\t\tgridSettings.$grid.alvaogrid(\'highlightNoCheck\', id);\r\n\t\t\t});\r\n\t\t\tgridSettings.$grid.alvaogrid(\'refresh\');\r\n\t\t}\r\n\t</script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework's page activator fills these properties before ExecuteAsync runs. Html is
        /// typed to GroupsModel so the lambdas above compile against it.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.GroupsModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
