/*
 * Renders the search results page for a SearchModel: Model.Mode picks the heading, the browser
 * title and the controller/action pair used for detail links. ExecuteAsync runs the server-side
 * setup, then writes an optional page title through a text tag helper, then the model's grid
 * through the "Grid" display template, and last defines a "scripts" section. That section's script
 * connects the grid to a command handler, the detail panel and page navigation, with mode names,
 * URLs, the grid name and the key column written in as JavaScript literals. Many script branches
 * compare the rendered mode name with a rendered enum name, so each such test has a fixed result
 * for a given page. Every tag helper scope opened with Begin is closed with End before the next
 * one opens.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Search_Index), @"mvc.1.0.view", @"/Views/Search/Index.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using System.Runtime.CompilerServices;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    #nullable restore
    #line 1 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
    using Mimerex.WebApp.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
    using Mimerex.WebApp;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
    using Mimerex.WebApp.Infrastructure;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
    using Mimerex.WebApp.Resources;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 7 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
    using Microsoft.AspNetCore.Antiforgery;

    #line default
    #line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"ce1628dcbc9950b2ae7d318e026a3793de1e3f27856a771aee68136c63ab0b81", @"/Views/Search/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Search/Index.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Search_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.SearchModel>
    {
        /// <summary>
        /// The tag helper context currently being built; Begin replaces it and End restores the
        /// outer one, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning disable 0414
        private string __tagHelperStringValueBuffer = null;
        #pragma warning restore 0414
        /// <summary>
        /// One runner per page instance; it runs every tag helper added to the current execution
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use so that its start and end writing-scope callbacks are bound to this
        /// page instance; these callbacks buffer a tag helper's child content instead of writing it
        /// straight to the response.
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
        /// Holds the text tag helper instance created for the page title element; it is replaced
        /// each time that element renders.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        /// <summary>
        /// Holds the script tag helper instance for the script element emitted inside the "scripts"
        /// section.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page body in document order; the "scripts" section is only registered
        /// here and its delegate runs later, when the layout renders that section.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            #nullable restore
            #line 1 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
              
                // Both locals are always assigned by the switch below, because the default label
                // shares the m_Tickets branch; they are later captured by the scripts section to
                // build detail URLs.
                string action;
                string controller;
                // Maps each mode to a heading and a route target, for example m_Persons gives
                // Detail on Person and m_Companies gives Detail on Company.
                switch (Model.Mode)
                {
                    // Any mode value not listed below also lands here, so it gets the ticket
                    // heading and Index on Ticket.
                    case SearchModel.SearchMode.m_Tickets:
                    default:
                        ViewBag.Heading =  Localization.SearchRequestsResults;
                        action = "Index";
                        controller = "Ticket";
                        break;

                    // Diary results link to Index on Act, and the script later treats the "Act"
                    // controller as the one whose rows open an act edit popup.
                    case SearchModel.SearchMode.m_Diary:
                        ViewBag.Heading = Localization.SearchDiaryResults;
                        action = "Index";
                        controller = "Act";
                        break;

                    case SearchModel.SearchMode.m_Persons:
                        ViewBag.Heading = Localization.PersonsSearchResults;
                        action = "Detail";
                        controller = "Person";
                        break;

                    case SearchModel.SearchMode.m_Companies:
                        ViewBag.Heading = Localization.CompaniesSearchResults;
                        action = "Detail";
                        controller = "Company";
                        break;
                }

                // A blank or whitespace-only search text gives a title that is just the heading;
                // otherwise the text is put first, for example "printer - " followed by the
                // heading.
                if (string.IsNullOrEmpty(Model.Text) || string.IsNullOrWhiteSpace(Model.Text))
                    ViewBag.Title = ViewBag.Heading;
                else
                    ViewBag.Title = Model.Text + " - " + ViewBag.Heading;

                // Sets the layout that wraps this body; the layout is also where the "scripts"
                // section defined below gets rendered.
                Layout = "~/Views/Shared/_Layout.cshtml";

                // Doubles every backslash so that, once the name is written between double quotes
                // in the script, JavaScript reads back the original single backslashes; for
                // example a name holding A\B is emitted as A\\B.
                var gridFullName = Model.Grid.FullName.Replace("\\", "\\\\");

                // Gives the context-menu page key sent to the command handler: m_Tickets gives
                // "Tickets", m_Diary gives "Act", and every other mode gives an empty string.
                var contextMenuForPage = Model.Mode switch
                {
                    SearchModel.SearchMode.m_Tickets => "Tickets",
                    SearchModel.SearchMode.m_Diary => "Act",
                    _ => "",
                };
            
            #line default
            #line hidden
            #nullable disable
            WriteLiteral("\r\n");
            #nullable restore
            #line 49 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
             // The title block is written only when ViewBag.OutlookAddin is false; the grid below
             // is rendered either way.
             if (!ViewBag.OutlookAddin)
            {

            
            #line default
            #line hidden
            #nullable disable
            WriteLiteral("    <div class=\"page__title\">\r\n        ");
            // Opens a scope for the title element; the lambda writing ViewBag.Heading is its child
            // content and runs only when the output content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ce1628dcbc9950b2ae7d318e026a3793de1e3f27856a771aee68136c63ab0b816358", async() => {
                Write(ViewBag.Heading);
            }
            );
            __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
            __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
            // Sets the intent on the helper instance and also records it as an element attribute,
            // so the element keeps intent="..." with the same value.
            __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
            __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the tag helper did not supply its own content, the child content (the heading) is
            // rendered as the element body.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the title scope and restores the previous execution context; a Begin left
            // without its End would leave later tag helpers nested inside this one.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n");
            #nullable restore
            #line 57 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
            }

            #line default
            #line hidden
            #nullable disable
            #nullable restore
            #line 58 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
// Renders Model.Grid through the "Grid" display template with extra view data; hideCustomRows is
// true only in m_Diary mode, and the other three values are the same for every mode.
Write(Html.DisplayFor(m => m.Grid, "Grid", new {diaryGridIdRowClass = "handle", trigerHightlightAt = true, hideCustomRows = (Model.Mode == SearchModel.SearchMode.m_Diary), defaultFilteringOperationIsContains = true}));

            #line default
            #line hidden
            #nullable disable
            WriteLiteral("\r\n\r\n\r\n");
            // Registers the "scripts" section; its body captures gridFullName, action, controller
            // and contextMenuForPage, which were computed above.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    ");
                // The script body is passed to the script tag helper as child content and is
                // rendered only when that helper's output content is requested.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ce1628dcbc9950b2ae7d318e026a3793de1e3f27856a771aee68136c63ab0b818570", async() => {
                WriteLiteral("\r\n\r\n        var gridFullName = \"");
                #nullable restore
                #line 63 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                       Write(gridFullName);

                #line default
                #line hidden
                #nullable disable
                // Builds the grid settings from two jQuery selectors: the element with the grid's
                // SafeName id and the element whose id is SafeNameForId followed by
                // "_compact_table_body".
                WriteLiteral("\";\r\n        var gridSettings = new GridSettings($(\'#");
                #nullable restore
                #line 64 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                         Write(Model.Grid.SafeName);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\'), $(\'#");
                #nullable restore
                #line 64 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                                                    Write(Model.Grid.SafeNameForId);

                #line default
                #line hidden
                #nullable disable
                // selectedTab starts as 'communication' only on m_Tickets pages; for example on an
                // m_Diary page the script reads "m_Diary" == "m_Tickets", which gives 'general'.
                WriteLiteral("_compact_table_body\'));\r\n\r\n        var tabSettings = {\r\n            selectedTab : \"");
                #nullable restore
                #line 67 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                      Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 67 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                            Write(SearchModel.SearchMode.m_Tickets);

                #line default
                #line hidden
                #nullable disable
                // The command handler receives the grid and tile elements plus the page key from
                // contextMenuForPage; its onCommandsRefreshed callback re-runs multiselect tagging
                // for this grid's id.
                WriteLiteral("\" ? \'communication\' : \'general\',\r\n            communicationMode : null\r\n        };\r\n\r\n        var commandHandler = new MimerexCommandHandler({\r\n            $grid: gridSettings.$grid,\r\n            $tiles: gridSettings.$tiles,\r\n            additionalContextMenuParams: { forPage: \'");
                #nullable restore
                #line 72 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                                        Write(contextMenuForPage);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\' },\r\n            onCommandsRefreshed: function () {\r\n                tagSelectionForMultiselect(\'");
                #nullable restore
                #line 74 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                       Write(Model.Grid.SafeNameForId);

                #line default
                #line hidden
                #nullable disable
                // getCommandType chooses a command descriptor from how many rows are selected; for
                // a single row only the m_Diary and m_Tickets branches return, so Persons and
                // Companies fall through to the final default return.
                WriteLiteral(@"');
            },
            getCommandType: function (selectedRows, context) {
                if (selectedRows.length == 1) {
                    var jsonData = selectedRows[0].rowData;
                    if (""");
                #nullable restore
                #line 79 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                     Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 79 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                  Write(SearchModel.SearchMode.m_Diary);

                #line default
                #line hidden
                #nullable disable
                // For a single diary row, the highlighted row's class and the row's act, approval,
                // relation, change, SLA alert, ticket node and task fields are packed into one
                // object.
                WriteLiteral(@""") {
                        var $row = gridSettings.$grid.find('.highlight');
                        var paramObj = {
                            actId: jsonData.iActId,
                            personId: ");
                #nullable restore
                #line 82 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                 // The value is written without quotes, so it becomes a literal
                                 // number or identifier in the generated object rather than a
                                 // string.
                                 Write(PersonPrincipal.CurrentPersonId);

                #line default
                #line hidden
                #nullable disable
                // Each removed or completed flag is true when that row field equals the row's dAct
                // value; relationRemoved uses strict equality while the others use loose equality.
                WriteLiteral(@",
                            personCreateId: jsonData.liActFromPersonId,
                            rowClass: $row.attr('class'),
                            approvalItemId: jsonData.liActHdTicketApprovalItemId,
                            relationId: jsonData.RelationId,
                            ticketChangeId: jsonData.TicketChangeId,
                            slaAlertId: jsonData.SlaAlertId,
                            ticketId: jsonData.iHdTicketId,
                            relationRemoved: jsonData.RelationRemoved === jsonData.dAct,
                            ticketNodeId: jsonData.TicketNodeId,
                            ticketNodeRemoved: jsonData.TicketNodeRemoved == jsonData.dAct,
                            ticketTaskId: jsonData.TicketTaskId,
                            ticketTaskRemoved: jsonData.TicketTaskRemoved == jsonData.dAct,
                            ticketTaskCompleted: jsonData.TicketTaskCompleted == jsonData.dAct
                        };
                   ");
                // The diary descriptor carries the row's ticket id as param1 and the packed object
                // as a JSON string in param2.
                WriteLiteral("     return { type: 37, param1: jsonData.iHdTicketId, param2: JSON.stringify(paramObj) };\r\n                    }\r\n                    if (\"");
                #nullable restore
                #line 99 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                     Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 99 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                  Write(SearchModel.SearchMode.m_Tickets);

                #line default
                #line hidden
                #nullable disable
                // For a single ticket row, a context menu always gets the ticket-id descriptor;
                // otherwise, if the detail is visible or no checkbox was used, the grid-name
                // descriptor is returned, else the ticket-id one.
                WriteLiteral(@""") {
                        if (context.isContextMenu) {
                            return { type: 2, param1: jsonData.iHdTicketId, param2: null };
                        }
                        var detailActive = context.detailVisible || !context.checkBoxUsed;
                        if (detailActive) {
                            return { type: 1, param1: gridFullName, param2: null };
                        }
                        return { type: 2, param1: jsonData.iHdTicketId, param2: null };
                    }
                }
                if (selectedRows.length == 0) {
                    if (""");
                #nullable restore
                #line 111 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                     Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 111 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                  Write(SearchModel.SearchMode.m_Tickets);

                #line default
                #line hidden
                #nullable disable
                // With nothing selected, m_Tickets returns the descriptor carrying gridFullName,
                // and every other mode returns one with null parameters; m_Persons reaches the
                // same null result through the final return.
                WriteLiteral(@""") {
                        return { type: 1, param1: gridFullName, param2: null };
                    }
                    if (""");
                #nullable restore
                #line 114 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                     Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" != \"");
                #nullable restore
                #line 114 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                  Write(SearchModel.SearchMode.m_Persons);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral(@""") {
                        return { type: 1, param1: null, param2: null };
                    }
                }
                if (selectedRows.length > 1) {
                    var ticketRows = selectedRows.map(function (r) {
                        var d = r.rowData;
                        return {
                            id: d.iHdTicketId,
                            solverOrOpMgr: !!d.TicketSolverOrSectionOperatorManagerSolver,
                            solverPersonId: d.liHdTicketSolverPersonId || null,
                            removed: d.dHdTicketRemoved != null,
                            canResolve: !!d.CanBeResolved,
                            customWorkflow: d.sHdTicketCustomWorkflowUrl != null,
                            hasApproval: d.ApprovalId != null,
                            resolved: d.dHdTicketResolved != null,
                            closed: d.ClosedDate != null,
                            sectionSolver: !!(d.sectionSolver || d.SectionSolver),
   ");
                // With several rows selected, each row becomes a summary: the !! forms turn
                // missing values into false, || null turns a falsy solver id into null, != null
                // treats both null and undefined as absent, and markBehavior defaults to 0; the
                // array goes in param1 as JSON.
                WriteLiteral(@"                         sectionMainSolver: !!d.SectionMainSolver,
                            anyRole: !!d.HaveAnySectionAnyRole,
                            markBehavior: d.TicketMarkBehavior || 0
                        };
                    });
                    return { type: 5, param1: JSON.stringify(ticketRows), param2: null };
                }
                return { type: 1, param1: null, param2: null };
            }
        });

        $(document).ready(function () {
            $('#noMatchesLabel').hide();
        });

        function handle(data, grid, event, row) {
            switch (data.command) {
                case 'open':
                    var shimmerOptions = {
                        win: window.open("""", '_blank'),
                        url: CreateUrl('");
                #nullable restore
                #line 140 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                   // Builds the 'open' URL from the action and controller chosen
                                   // by the mode switch, with data.parameters.Id as the Id
                                   // parameter; the blank window is opened first and given to the
                                   // loading helper together with that URL.
                                   Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                WriteLiteral(@"/', { Id: data.parameters.Id }, false),
                        isPopup: false
                    }
                    loadingShimmer(null, shimmerOptions);
                    break;
            }
        }

        gridSettings.$grid.on('load.alvaogrid', function (e, entireRows) {
            if (typeof (changeSearching) === 'function') {
                changeSearching('");
                #nullable restore
                #line 151 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                            // When a changeSearching function exists on the page, it is called
                            // with the mode string each time the grid finishes loading.
                            Write(Model.ModeString);

                #line default
                #line hidden
                #nullable disable
                // The rest of the load handler acts only when exactly one row was loaded: it
                // either navigates straight to that row's detail page or highlights and selects
                // that row.
                WriteLiteral(@"');

                if (entireRows === 1) {
                    var rowData = $(this).alvaogrid('row', 0);
                }
            }

            if (entireRows === 1) {
                var key = 0;
                if (""");
                #nullable restore
                #line 159 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                     // bool.ToString gives "True" or "False", so it is lowercased to match the
                     // "true" literal in the script comparison.
                     Write(ContextParameters.UseOrdinaryLinks.ToString().ToLower());

                #line default
                #line hidden
                #nullable disable
                WriteLiteral(@""" === ""true"") {
                    if ($('table.grid-display-mode-show').length > 0) {
                        var rowData = $(this).alvaogrid('row', 0);
                        key = rowData['");
                #nullable restore
                #line 162 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                  // The key column's display name is used as the property name
                                  // when reading the key from the first row's data.
                                  Write(Model.Grid.KeyColumn.DisplayDbColumn);

                #line default
                #line hidden
                #nullable disable
                // In tile mode, the key comes from the ticket data stored on the only tile, and
                // navigation happens only when the key is above 0, so a zero key leaves the page
                // in place.
                WriteLiteral(@"']
                    }
                    else {
                        var onlyTile = $('.tile-list-item');
                        if (onlyTile.length > 0 && onlyTile.data('ticket') !== undefined) {
                            key = $('.tile-list-item').data('ticket').iHdTicketId;
                        }
                    }

                    if (key > 0) {
                        window.location = CreateUrl('");
                #nullable restore
                #line 172 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                               Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                // When ordinary links are off, the single row is highlighted instead of navigated
                // to.
                WriteLiteral(@"/', { Id: key }, false);
                    }
                } else {
                    if ($('table.grid-display-mode-show').length > 0) {
                        var rowData = $(this).alvaogrid('row', 0);
                        if (""");
                #nullable restore
                #line 176 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                         Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 176 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                          Write(SearchModel.SearchMode.m_Diary);

                #line default
                #line hidden
                #nullable disable
                // Diary pages highlight the first table row element; other modes highlight by the
                // row's key column value.
                WriteLiteral(@""") {
                            var $firstRow = gridSettings.$grid.find('table > tbody > tr:first');
                            if ($firstRow.length > 0) {
                                gridSettings.$grid.alvaogrid('highlightNoCheck', $firstRow);
                            }
                        } else {
                            gridSettings.$grid.alvaogrid('highlightNoCheck', rowData['");
                #nullable restore
                #line 182 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                                                               Write(Model.Grid.KeyColumn.DisplayDbColumn);

                #line default
                #line hidden
                #nullable disable
                // In tile mode the single tile is selected by ticket id inside the element with
                // the fixed id Search_compact_table_body.
                WriteLiteral(@"']);
                        }
                    }
                    else {
                        var onlyTile = $('.tile-list-item');
                        if (onlyTile.length > 0 && onlyTile.data('ticket') !== undefined) {
                            key = $('.tile-list-item').data('ticket').iHdTicketId;
                            $(""#Search_compact_table_body"").ticketstiles(key, 'selectTile');
                        }
                    }
                }

            }
        });

        gridSettings.$grid.on('highlight', function (e, key, data, checkBoxUsed, doNotHighlight) {
            var origFocus = document.activeElement;
            var options = null;
            saveTabSettings();
            if (""");
                #nullable restore
                #line 198 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
             // The highlight handler first saves the active detail tab and communication mode, so
             // the options built next open on the tab the user last had open, then restores the
             // previously focused element.
             Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 198 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                              Write(SearchModel.SearchMode.m_Diary);

                #line default
                #line hidden
                #nullable disable
                // Diary detail and new-page URLs both come from GetDiaryActUrl; the detail panel
                // is not opened when the row has a non-null custom workflow URL.
                WriteLiteral(@""") {
                var url = GetDiaryActUrl(data);
                options = {
                    detailUrl: url,
                    newPageUrl: url,
                    gridSettings: gridSettings,
                    checkBoxUsed: checkBoxUsed,
                    dontOpenDetail: data['sHdTicketCustomWorkflowUrl'] !== null
                };
            }
            else if (""");
                #nullable restore
                #line 205 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                 Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 205 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                              Write(SearchModel.SearchMode.m_Tickets);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\") {\r\n");
                // In ticket mode the event's key is replaced by the row's ticket id before the
                // ticket detail options are built with the saved tab settings.
                WriteLiteral("                key = data.iHdTicketId;\r\n                options = getTicketDetailOptions(key, tabSettings.selectedTab, tabSettings.communicationMode, gridSettings.isGridShown(), doNotHighlight, false);\r\n                options.checkBoxUsed = checkBoxUsed;\r\n            }\r\n            else if (\"");
                #nullable restore
                #line 211 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                 Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 211 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                              Write(SearchModel.SearchMode.m_Persons);

                #line default
                #line hidden
                #nullable disable
                // Persons mode uses the person detail options; every other mode, Companies
                // included, falls to the generic branch with modal:false for the panel and a plain
                // id for a new page.
                WriteLiteral(@""") {
                options = getPersonDetailOptions(key, tabSettings.selectedTab, gridSettings,  false);
            }
            else {
                options = {
                    detailUrl: CreateUrl('");
                #nullable restore
                #line 215 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                   Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("/\', { id: key, modal: false }, false),\r\n                    newPageUrl: CreateUrl(\'");
                #nullable restore
                #line 216 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                      Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                WriteLiteral(@"/', { id: key }, false),
                    gridSettings: gridSettings,
                    checkBoxUsed: checkBoxUsed,
                    dontOpenDetail: false
                };
            }
            $('.layout_body_detail').detail(null, options);

            if (origFocus)
                origFocus.focus();
        });

        gridSettings.$grid.on('dblclickRow', function (e, key, data) {
            if ('");
                #nullable restore
                #line 227 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
             // The double-click branch depends on the server-side controller value: "Act" opens an
             // edit popup for the act, and "Ticket" opens the ticket edit drawer only for rows
             // flagged as solver or section solver.
             Write(controller);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\' === \"Act\") {\r\n                var actId = GetActId(data);\r\n                var actType = GetActType(data);\r\n                openPopup(event, CreateUrl(\'");
                #nullable restore
                #line 230 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                       Write(Url.DefaultAction("Edit", "Act"));

                #line default
                #line hidden
                #nullable disable
                // An act type of 0 from GetActType is sent as null; the command list is refreshed
                // after the popup is opened.
                WriteLiteral("\', { id: actId, type: ((actType == 0) ? null : actType), ticketId: data.iHdTicketId}));\r\n                commandHandler.refreshCommands();\r\n            } else if (\'");
                #nullable restore
                #line 232 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                 Write(controller);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\' === \"Ticket\") {\r\n                if (data.TicketSolverOrSectionOperatorManagerSolver || data.sectionSolver) {\r\n                    gridSettings.$grid.alvaogrid(\'editOnDblClick\', \'");
                #nullable restore
                #line 234 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                                                Write(Url.DefaultAction("Edit", "Ticket"));

                #line default
                #line hidden
                #nullable disable
                // Only ticket rows whose solver flags are truthy open the edit drawer; other
                // ticket rows do nothing on double-click.
                WriteLiteral(@"', [{ 'paramName': 'id', 'value': data.iHdTicketId }, { 'paramName': 'useDrawer', 'value': true }]);
                    commandHandler.refreshCommands();
                }
            }
        });

		gridSettings.$grid.on('unhighlight', function (e, key, data, checkBoxUsed, showDetail) {
			var origFocus = document.activeElement;
			if (showDetail) {
				if (""");
                #nullable restore
                #line 243 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                 Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 243 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                                              Write(SearchModel.SearchMode.m_Diary);

                #line default
                #line hidden
                #nullable disable
                // In m_Diary mode an unhighlight without row data only restores focus and returns,
                // so no detail panel is opened for a missing row.
                WriteLiteral("\" && !data) {\r\n\t\t\t\t\tif (origFocus)\r\n\t\t\t\t\t\torigFocus.focus();\r\n\t\t\t\t\treturn;\r\n\t\t\t\t}\r\n\t\t\t\tvar detailUrl, newPageUrl;\r\n\t\t\t\tif (\"");
                #nullable restore
                #line 248 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                 Write(Model.Mode);

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("\" == \"");
                #nullable restore
                #line 248 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                              Write(SearchModel.SearchMode.m_Diary);

                #line default
                #line hidden
                #nullable disable
                // Diary rows get a non-modal detail URL and a separate new-page URL from
                // GetDiaryActUrl; other modes build both URLs from the route target and the key.
                WriteLiteral(@""") {
					detailUrl = GetDiaryActUrl(data, false);
					newPageUrl = GetDiaryActUrl(data);
				} else {
					detailUrl = CreateUrl('");
                #nullable restore
                #line 251 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
									  Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                WriteLiteral("/\', { id: key, modal: false }, false);\r\n\t\t\t\t\tnewPageUrl = CreateUrl(\'");
                #nullable restore
                #line 252 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
									  Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                // When showDetail is false the detail panel is closed, but only if it is currently
                // visible.
                WriteLiteral(@"/', { id: key }, false);
				}
				options = {
					detailUrl: detailUrl,
					newPageUrl: newPageUrl,
					gridSettings: gridSettings,
					checkBoxUsed: checkBoxUsed,
					dontOpenDetail: false
				};
				$('.layout_body_detail').detail(null, options);
			} else {
				if ($('.layout_body_detail').is(':visible')) {
					$('.layout_body_detail').detail('close', null);
				}
			}
			if (origFocus)
				origFocus.focus();
		});

		gridSettings.$grid.on('unhighlightMultiSelect', function (e, hideDetail) {
			if (hideDetail){
				var origFocus = document.activeElement;
				if ($('.layout_body_detail').is(':visible')) {
					$('.layout_body_detail').detail('close', null);
					if (origFocus)
						origFocus.focus();
				}
			}
        });

        function GetDiaryActUrl(data, modal) {
            var actId = GetActId(data);
            var actType = GetActType(data);
            var params = { id: actId, type: ((actType == 0) ? null : actType), ticketId: data.iHdTicketId };
            if (modal !== undefined) params.modal = modal;
            return CreateUrl('");
                #nullable restore
                #line 280 "/__w/MIMEREX_Suite/MIMEREX_Suite/apps/WebApp/Views/Search/Index.cshtml"
                         Write(Url.DefaultAction(action, controller));

                #line default
                #line hidden
                #nullable disable
                // The modal parameter is added only when the caller passes it, so
                // GetDiaryActUrl(data) leaves modal out and GetDiaryActUrl(data, false) sends
                // modal=false.
                WriteLiteral(@"/', params, false);
        }

        function GetActType(data)
        {
            if(data.iActId!= null) return 1;
            if(data.liActHdTicketApprovalItemId != null) return 3;
            if(data.TicketChangeId != null) return 4;
            if(data.RelationId != null && data.RelationRemoved == null ) return 5;
            if(data.RelationId != null && data.RelationRemoved != null ) return 6;
            if(data.SlaAlertId != null) return 7;
            return 0;

        }
        function GetActId(data)
        {
            if(data.iActId!= null) return data.iActId;
            if(data.liActHdTicketApprovalItemId != null) return data.liActHdTicketApprovalItemId;
            if(data.TicketChangeId != null) return data.TicketChangeId;
            if(data.SlaAlertId != null) return data.SlaAlertId;
            if(data.RelationId != null) return data.RelationId;
            return 0;
        }

        function saveTabSettings() {
            var activeTab = $('.item-detail__detail__t");
                // The active tab's tab-name attribute becomes the selected tab; only when that tab
                // is 'communication' is the active mode link's tabmode data stored as well.
                WriteLiteral("abs .item-detail__detail__tabs__tab-active\');\r\n            if (activeTab !== undefined) {\r\n                tabSettings.selectedTab = activeTab.attr(\"tab-name\");\r\n            }\r\n            if (\'communication\' === tabSettings.selectedTab) {\r\n                tabSettings.communicationMode = activeTab.find(\'.communication-tab-menu .item-detail__detail__tabs__tab_href.active-mode\').data(\'tabmode\');\r\n            }\r\n        }\r\n    ");
                }
                );
                // The script element is produced by the script tag helper, with its type set from
                // the shared static attribute.
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                // The script output is written into the section, and End closes the script scope
                // so the context from before this section is restored.
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected properties are set by the page activator; Url supplies DefaultAction for
        /// the route URLs and Html supplies DisplayFor for the grid.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mimerex.WebApp.Models.SearchModel> Html { get; private set; } = default!;
        #nullable disable
        /// <summary>
        /// A single static instance of the type="text/javascript" attribute is shared by every
        /// render of this page.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning restore 219, 414
    }
}
#pragma warning restore 1591
