/*
 * Renders the admin page that lists the week opening-hour intervals of one opening-hours record.
 * ExecuteAsync picks the admin forms layout, builds a title from the model name, shows a heading
 * only outside a popup, draws the model's grid through the "Grid" display template, and defines a
 * scripts section. That script hooks the grid to add, edit and delete actions. These open a modal
 * editor or post to the OpeningHour controller, then refresh the grid and the opener window's
 * list. The popup flag is computed once and used both for the heading and for the reload URL after
 * deletion.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_OpeningHour_WeekOpeningHours), @"mvc.1.0.view", @"/Views/OpeningHour/WeekOpeningHours.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #nullable restore
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Models;
    using Mimerex.WebApp.Resources;
    using Mimerex.WebApp.TagHelpers;

    #line default
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.TagHelpers;

    #line default
    #line hidden
    #nullable restore
    /// <summary>
    /// These hashes tie the class to its view file and the imports file and should not be edited by
    /// hand.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"4d8eb43d42d8c3cd98095420b1c4e2674cf179869c07c0cbcdb859f4902f6ec1", @"/Views/OpeningHour/WeekOpeningHours.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/OpeningHour/WeekOpeningHours.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_OpeningHour_WeekOpeningHours : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.OpeningHours.WeekOpeningHoursModel>
    {
        /// <summary>
        /// Holds the context of the tag helper element being rendered. Begin replaces it and End
        /// restores the outer one, so every Begin must be matched by an End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Creates the scope manager lazily on first use. It gets the page's writing-scope
        /// callbacks, so tag helper child content is buffered on its own instead of going straight
        /// to the response.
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
        /// Replaced with a fresh instance from CreateTagHelper each time the mimerex-text element
        /// is rendered.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        #line hidden
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page body in order. Layout and ViewBag.Title are set before any output, so
        /// the layout can use them when it renders around this body.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 4 "/Views/OpeningHour/WeekOpeningHours.cshtml"
  
    Layout = "~/Views/Shared/_AdminForms.cshtml";
    ViewBag.Title = Model.Name + " - " + Localization.IntervalsOfOpeningHours;
    // A non-null ViewBag.isPopup wins even when it is false. Otherwise the "Popup" parameter must
    // equal exactly "True", so "true" or "1" give false.
    bool isPopup = ViewBag.isPopup != null ? ViewBag.isPopup : Context.GetParam("Popup") == "True";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 9 "/Views/OpeningHour/WeekOpeningHours.cshtml"
 // In a popup the heading is left out, and only the grid and scripts are rendered.
 if (!isPopup)
{
    

#line default
#line hidden
#nullable disable
                WriteLiteral("    <div class=\"page__title\">\r\n        ");
                // Starts a scope for the mimerex-text element with both start and end tags. The
                // lambda is its child content and writes the title only when that content is
                // requested.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "4d8eb43d42d8c3cd98095420b1c4e2674cf179869c07c0cbcdb859f4902f6ec15289", async() => {
#nullable restore
#line 11 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                   Write(ViewBag.Title);

#line default
#line hidden
#nullable disable
                }
                );
                __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
#nullable restore
#line 11 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                   // The intent is set as a property for the helper and also recorded as an
                   // attribute on the context.
                   __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // When the helper has not replaced the content, SetOutputContentAsync runs the
                // child lambda, so the title still appears inside the element.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // Closes the scope opened by Begin and brings back the previous context before
                // more literal output is written.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 12 "/Views/OpeningHour/WeekOpeningHours.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 14 "/Views/OpeningHour/WeekOpeningHours.cshtml"
// Renders the grid with extra flags for a handle column, checkboxes and a switcher. The nested
// ViewDataDictionary is built fresh with an empty metadata provider and new model state, so its
// only entry is openingHourId, taken from the grid model.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { handle = "handle", checkbox = true,switcher = true, ViewData = new ViewDataDictionary(
    metadataProvider: new EmptyModelMetadataProvider(),
    modelState: new ModelStateDictionary()) { { "openingHourId", Model.Grid.OpeningHourId } }}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // The section body runs only when the layout renders the "scripts" section, so the
            // layout decides where the script ends up.
            DefineSection("scripts", async() => {
                WriteLiteral(@"
    <script>
        var gridSettings = new GridSettings($('#");
#nullable restore
#line 19 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                                        // The grid's SafeName goes inside a jQuery id selector, so
                                        // it must match the id the Grid template gives the grid
                                        // element.
                                        Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
                WriteLiteral("'));\r\n        function addWeekOpeningHours() {\r\n            ShowModalWindow(\'");
#nullable restore
#line 21 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                        Write(Url.DefaultAction("EditWeekOpeningHours", "OpeningHour"));

#line default
#line hidden
#nullable disable
                // Adding sends selectWeekOpeningHoursId 0, while editing sends the selected row's
                // id. Both calls refresh the grid when the modal window closes.
                WriteLiteral("\', {selectWeekOpeningHoursId: 0 , openingHoursId: \'");
#nullable restore
#line 21 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                                                                                                              Write(Model.OpeningHoursId);

#line default
#line hidden
#nullable disable
                // Editing runs only when exactly one row is selected. With no rows or several rows
                // it does nothing.
                WriteLiteral("\'},function() {\r\n                refreshGrid();\r\n            });\r\n        }\r\n        function editWeekOpeningHours() {\r\n            var selectedRows = gridSettings.selectedRows();\r\n            if (selectedRows.length == 1) {\r\n                var id = selectedRows[0].rowData.WeekOpeningHoursId;\r\n                ShowModalWindow(\'");
#nullable restore
#line 28 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                            Write(Url.DefaultAction("EditWeekOpeningHours", "OpeningHour"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\', { selectWeekOpeningHoursId: id, openingHoursId: \'");
#nullable restore
#line 28 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                                                                                                                      Write(Model.OpeningHoursId);

#line default
#line hidden
#nullable disable
                // Deleting collects highlighted rows only after the user picks the destructive
                // button, and it posts only if at least one id was found. Ids are joined with a
                // comma and a space, so rows 4 and 7 are sent as "4, 7".
                WriteLiteral(@"' },function() {
                    refreshGrid();
                });
            }
        }
        function deleteWeekOpeningHours() {

            var itemsToDelete = [];
            var items = gridSettings.$grid.find("".highlight"");
            ShowModalDialog([
                    DialogButtonFactory.Destructive(),
                    DialogButtonFactory.CancelDestructive()
                ], Localization['DeleteAllItems'], Localization['Warning'], function (result) {
                if (result === DialogButtons.Destructive) {
                    $.each(items, function (index, item) {
                        var rowData = $(item).data('row');
                        itemsToDelete.push(rowData.WeekOpeningHoursId);
                    });
                    if (itemsToDelete.length > 0)
                        $.post(""");
#nullable restore
#line 50 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                         Write(Url.DefaultAction("DeleteWeekOpeningHours", "OpeningHour"));

#line default
#line hidden
#nullable disable
                WriteLiteral("\", { ids: itemsToDelete.join(\", \"), openingHoursId: \'");
#nullable restore
#line 50 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                                                                                                                          Write(Model.OpeningHoursId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\' }, function (data) {\r\n                            window.location.replace(\"");
#nullable restore
#line 51 "/Views/OpeningHour/WeekOpeningHours.cshtml"
                                                // After deletion the page reloads with the record id
                                                // and the popup flag. A true flag is written as True
                                                // in the query, which matches the "Popup" check near
                                                // the top, so a popup stays a popup.
                                                Write(Url.DefaultAction("WeekOpeningHours", "OpeningHour", new{ id = Model.OpeningHoursId, popup=isPopup}));

#line default
#line hidden
#nullable disable
                // refreshGrid reloads this grid. When the device is not mobile and an opener
                // window exists, it refreshes the opener's opening-hours list grid if present, or
                // else reloads the whole opener. setDetailAndCallCommands asks for commands with
                // the single row's id, -1 for several rows, or 0 for none. Highlight changes rerun
                // it, and a double-click on a row opens the editor.
                WriteLiteral(@""");
                        });
                }
            });
        }
        function refreshGrid() {
            gridSettings.$grid.alvaogrid('refresh');
			if(LAYOUT_GLOBAL.device.mobileDeviceOrOA == false && openerExists()){
			    if (window.opener.$('#Hd-OpeningHoursListCtrl').length > 0 ) {
					window.opener.$('#Hd-OpeningHoursListCtrl').alvaogrid('refresh');
				}else{
					window.opener.location.reload();
				}
			}
        }
        function setDetailAndCallCommands() {
            var row = gridSettings.$grid.find("".highlight"");

            if(row.length == 1 ) {
                var jsonData = jQuery.parseJSON(row.attr('data-row'));
                getNewCommands(1022, jsonData.WeekOpeningHoursId, null, gridSettings.$grid);
            }
            if (row.length > 1) {
                getNewCommands(1022, -1, null, gridSettings.$grid);
            }
            if (row.length == 0) {
                getNewCommands(1022, 0, null, gridSettings.$grid);
            }
        }

        gridSettings.$grid.on('highlight', function () {
            setDetailAndCallCommands();
        });

        gridSettings.$grid.on('unhighlight', function () {
            setDetailAndCallCommands();
        });

        gridSettings.$grid.on('unhighlightMultiSelect', function () {
            setDetailAndCallCommands();
        });
        gridSettings.$grid.on('dblclickRow', function (e, key, data) {
            editWeekOpeningHours();
        });
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The RazorInject properties are filled by the view activator before ExecuteAsync runs.
        /// Url and Html are used in the body above, so they must be set by then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mimerex.WebApp.Models.OpeningHours.WeekOpeningHoursModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
