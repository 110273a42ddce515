/*
 * Renders the software profiles list page: it sets the title and the admin layout, shows the
 * model's grid through the "Grid" display template and defines a "scripts" section with the client
 * code for that grid. The script finds the grid by its safe name and maps the current selection to
 * command 1053. It deletes highlighted profiles after confirmation, asking the server about each
 * one first, and opens the detail, list or edit pages from grid events. Server URLs are placed
 * into the script with Url.DefaultAction, so routes stay generated on the server.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SWProfiles_Index), @"mvc.1.0.view", @"/Views/SWProfiles/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using Mimerex.WebApp.Infrastructure;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Diagnostics;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    #line 9 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    #line 10 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Localization;

    #line default
    #line hidden
    #line 2 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using System.ComponentModel.DataAnnotations;

    #line default
    #line hidden
    #line 3 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"
    using System.Threading.Tasks;

    #line default
    #line hidden
    #line 5 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "/src/Mimerex.WebApp/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    /// <summary>
    /// Pairs the view and the imports file with SHA-256 checksums of their content, stored as
    /// metadata on the page class.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"0880fd9a0a9fc4367284edf0169c0324c2cdf310d4aeab1f3a3d815aaa5ba818", @"/Views/SWProfiles/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SWProfiles/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_SWProfiles_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SWProfiles.SWProfilesModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// The body writes the page in order; the scripts section is only registered here, and its
        /// delegate runs when the layout renders that section.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 6 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
  
    // Sets the title in ViewBag and chooses the admin layout, so this page's output is rendered
    // inside that layout.
    ViewBag.Title = Mimerex.WebApp.Resources.Localization.SoftwareProfiles;
    Layout = "~/Views/Shared/_LayoutAdmin.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 10 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
// The anonymous object's properties are passed to the "Grid" display template as extra view data,
// which sets the command handling, scroll, work-area and wide-checkbox options.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { GridOptions = "handleCommands", ScrollBodyToRight = true, IsWorkArea=false, IsWideCheckbox = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // Content written inside this delegate goes to the "scripts" section, not to the body.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script language=\"javascript\">\r\n        var gridSettings = new GridSettings($(\'#");
                // The grid's safe name goes into a jQuery id selector, so it must match the id
                // that the grid template renders.
                Write(
#nullable restore
#line 15 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                  Model.Grid.SafeName

#line default
#line hidden
#nullable disable
                );
                // getCommandType sends the row's profile id when exactly one row is selected, 0
                // when none are and -1 when there are several; for example, three selected rows
                // give param1 -1. deleteSWProfile collects the highlighted rows before the
                // confirmation dialog is shown.
                WriteLiteral(@"'));

        var commandHandler = new MimerexCommandHandler({
            $grid: gridSettings.$grid,
            getCommandType: function (selectedRows) {
                if (selectedRows.length === 1) {
                    return { type: 1053, param1: selectedRows[0].rowData.iSwProfileId, param2: null };
                }
                else if (selectedRows.length === 0) {
                    return { type: 1053, param1: 0, param2: null };
                }
                else {
                    return { type: 1053, param1: -1, param2: null };
                }
            }
        });

        function deleteSWProfile() {
            var ids = [];
            var items = gridSettings.$grid.find("".highlight"");

            var profileUsed = false;
            var profileCount = 0;

            ShowModalDialog([
                    DialogButtonFactory.Destructive(),
                    DialogButtonFactory.CancelDestructive()
                ], Localization.DeleteGroup, Localiz");
                WriteLiteral("ation[\'Warning\'], function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.each(items, function (index, item) {\r\n                        var rowData = $(item).data(\'row\');\r\n                        $.ajax({\r\n                            type: \'POST\',\r\n                            url: \'");
                // This URL checks whether one profile is in use; it is called once for each
                // highlighted row.
                Write(
#nullable restore
#line 39 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                              Url.DefaultAction("ProfileUsed", "SWProfile")

#line default
#line hidden
#nullable disable
                );
                // Each request has async set to false, so every answer is in before
                // deleteSwProfiles runs. With three highlighted rows, one of them in use, the
                // result is profileUsed true, two ids joined with ", " and profileCount 3, because
                // the count includes the row that is in use.
                WriteLiteral(@"',
                            data: { id: rowData.iSwProfileId },
                            async: false,
                            success: function (returnedData) {
                                if (returnedData === true) {
                                    profileUsed = true;
                                } else {
                                    ids.push(rowData.iSwProfileId);
                                }
                            }
                        });
                        profileCount++;
                    });
                    deleteSwProfiles(profileUsed, ids.join("", ""), false, profileCount);
                }
            });
        }

        gridSettings.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
            var options = {
                detailUrl: CreateUrl('");
                // On highlight, the detail panel opens with the Detail URL for the row key, and
                // newPageUrl points at the Index action with the same key.
                Write(
#nullable restore
#line 63 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                                 Url.DefaultAction("Detail", "SWProfile")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("/\', { id: key }, false),\r\n                newPageUrl: CreateUrl(\'");
                Write(
#nullable restore
#line 64 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                                  Url.DefaultAction("Index", "SWProfile")

#line default
#line hidden
#nullable disable
                );
                // Unhighlight closes the detail panel unless showDetail is true, in which case it
                // reopens with the same options as highlight; the multi-select variant closes it
                // and passes hideDetail along.
                WriteLiteral(@"/', { Id: key }, false),
                gridSettings: gridSettings,
                checkBoxUsed: checkBoxUsed
            };

            $('.layout_body_detail').detail(null, options);
        });

		gridSettings.$grid.on('unhighlight', function (e, key, data, checkBoxUsed, showDetail) {
			if(showDetail != true){
				$('.layout_body_detail').detail('close', true);
			}else{
				var options = {
					detailUrl: CreateUrl('");
                Write(
#nullable restore
#line 75 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                                     Url.DefaultAction("Detail", "SWProfile")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral("/\', { id: key }, false),\r\n\t\t\t\t\tnewPageUrl: CreateUrl(\'");
                Write(
#nullable restore
#line 76 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                                      Url.DefaultAction("Index", "SWProfile")

#line default
#line hidden
#nullable disable
                );
                WriteLiteral(@"/', { Id: key }, false),
					gridSettings: gridSettings,
					checkBoxUsed: checkBoxUsed
				};
				$('.layout_body_detail').detail(null, options)
			}
		});
		gridSettings.$grid.on('unhighlightMultiSelect', function (e, hideDetail) {
			$('.layout_body_detail').detail('close', hideDetail);
		});

        gridSettings.$grid.on('dblclickRow', function (e, key, data) {
            gridSettings.$grid.alvaogrid('editOnDblClick', '");
                // A double click opens the Edit action with the row's profile id as the "id"
                // parameter.
                Write(
#nullable restore
#line 87 "/src/Mimerex.WebApp/Views/SWProfiles/Index.cshtml"
                                              Url.DefaultAction("Edit", "SWProfile")

#line default
#line hidden
#nullable disable
                );
                // swProfileSelectRow registers a one-time load handler before it calls refresh, so
                // the handler catches that refresh's load and then highlights the given id without
                // ticking its checkbox.
                WriteLiteral(@"', [{ 'paramName': 'id', 'value': data.iSwProfileId }]);
        });

        function swProfileSelectRow(id) {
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
        /// The properties marked for injection are filled in when the page is activated, before
        /// ExecuteAsync runs.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SWProfiles.SWProfilesModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
