/*
 * Renders the tickets list page for a TicketsListModel as a Razor view. It writes an optional page
 * title through the project's Text tag helper, then the grid through the "Grid" display template,
 * then a "scripts" section that loads a script bundle and emits inline JavaScript. That script
 * wires grid selection, double-click and highlight events to a detail pane. ExecuteAsync first
 * derives values from the request and model (the warning message, the escaped grid name) and then
 * writes the output in document order. Both tag helper calls share one execution-context field and
 * a lazily built scope manager, so each Begin is closed by End before the next one starts.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_SD_Tickets_TicketsList), @"mvc.1.0.view", @"/Views/SD/Tickets/TicketsList.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using System.Text.Encodings.Web;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using System.Resources;
    using Mimerex.WebApp.Models;
    using Mimerex.API;
    using Mimerex;
    using Mimerex.WebApp;
    using Mimerex.WebApp.Infrastructure;
    using System.Net.Mail;
    using Mimerex.Apps;
    // Each attribute pairs a view source path with a SHA-256 checksum of its contents, which the
    // Razor hosting layer can compare to tell whether that source has changed.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"44541367ae032550510f1bcf8d3671bc1514ff7130d3994b7f370cd82fa5acf5", @"/Views/SD/Tickets/TicketsList.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SD/Tickets/TicketsList.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_SD_Tickets_TicketsList : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<TicketsListModel>
    #nullable disable
    {
        /// <summary>
        /// The bundle name is fixed, so one static attribute instance serves every render: its
        /// Value is cast to string for BundleName and the same instance is added to the tag's
        /// attribute list.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "wwwroot/bundles/translate-button.min.js", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        /// <summary>
        /// Points at the tag helper currently being rendered; Begin replaces it and End hands back
        /// the enclosing context, so it is only meaningful between a Begin/End pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Executes every tag helper added to an execution context, letting each one shape the
        /// output before it is written.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Backing field for the lazily created scope manager below; it stays null until a tag
        /// helper is first rendered on this page instance.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The manager is built with the page's Start/EndTagHelperWritingScope so tag helper child
        /// content goes to its own buffer instead of straight to the response.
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
        /// Reassigned through CreateTagHelper on every render of the title block, so no state
        /// carries over between renders.
        /// </summary>
        private global::Mimerex.WebApp.TagHelpers.Text __Mimerex_WebApp_TagHelpers_Text;
        private global::BundlerMinifier.TagHelpers.BundleTagHelper __BundlerMinifier_TagHelpers_BundleTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in order. Any await inside is only on tag helper work, and the
        /// scripts section body runs later, when the layout renders it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The layout can read this title from ViewBag.
            ViewBag.Title = Model.Title;

            // The message stays null when the request has no afterTicketsActionMessage value, and
            // the script at the end then skips the warning.
            string message = null;
            if (Context.GetParam("afterTicketsActionMessage") != null)
            {
                message = Context.GetParam("afterTicketsActionMessage");
            }
    
            // Doubles each backslash so the name survives inside a JavaScript string literal: a
            // name A\B is written as A\\B, which the browser reads back as A\B. The comparison in
            // getCommandType relies on this to match the single-backslash form of the grid path.
            string gridFullName = Model.Grid.FullName.Replace("\\", "\\\\");

            // The title block is written only for a non-empty Name, so a null or empty name leaves
            // no empty title div.
            if (!string.IsNullOrEmpty(Model.Name))
            {
                WriteLiteral("    <div class=\"page__title\">\r\n        ");
                // The delegate is the tag's child content; Write HTML-encodes Model.Name before
                // the Text tag helper receives it.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("mimerex-text", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "44541367ae032550510f1bcf8d3671bc1514ff7130d3994b7f370cd82fa5acf55292", async() => {
                    Write(Model.Name);
                }
                );
                __Mimerex_WebApp_TagHelpers_Text = CreateTagHelper<global::Mimerex.WebApp.TagHelpers.Text>();
                __tagHelperExecutionContext.Add(__Mimerex_WebApp_TagHelpers_Text);
                // The intent is set on the helper for processing and also recorded as an attribute
                // on the context, so both views of the tag agree.
                __Mimerex_WebApp_TagHelpers_Text.Intent = global::Mimerex.WebApp.TagHelpers.TextIntent.pageTitle;
                __tagHelperExecutionContext.AddTagHelperAttribute("intent", __Mimerex_WebApp_TagHelpers_Text.Intent, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // If the tag helper did not replace the content itself, the child content delegate
                // is run so the name still appears.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // Closes the scope opened by Begin and restores the previous execution context.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    </div>\r\n");
            }
            WriteLiteral("\r\n");
            // Only requester lists get a ViewData copy carrying RequesterId for the Grid template.
            // Every other list type gets the same handle, mode and filter options without it.
            if (Model.TicketsListType == TicketsListTypes.RequesterTickets)
            {
                Write(Html.DisplayFor(m => m.Grid, "Grid", new { mode = "handle", handle = true, fullFilter = true, viewData = new ViewDataDictionary(ViewData) { { "RequesterId", Model.RequesterId } } }));
            }
            else
            {
                Write(Html.DisplayFor(m => m.Grid, "Grid", new { mode = "handle", handle = true, fullFilter = true }));
            }
            WriteLiteral("\r\n");
            // This body runs only when the layout renders the "scripts" section.
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    ");
                // A self-closing tag has no child content, so the delegate is empty.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("bundle", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "44541367ae032550510f1bcf8d3671bc1514ff7130d3994b7f370cd82fa5acf58480", async() => {
                }
                );
                __BundlerMinifier_TagHelpers_BundleTagHelper = CreateTagHelper<global::BundlerMinifier.TagHelpers.BundleTagHelper>();
                __tagHelperExecutionContext.Add(__BundlerMinifier_TagHelpers_BundleTagHelper);
                __BundlerMinifier_TagHelpers_BundleTagHelper.BundleName = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                // GridSettings receives jQuery selectors built from the grid's SafeName and from
                // SafeNameForId plus a compact table body suffix.
                WriteLiteral("\r\n    <script>\r\n        var gridSettings = new GridSettings($(\'#");
                Write(Model.Grid.SafeName);
                WriteLiteral("\'), $(\'#");
                Write(Model.Grid.SafeNameForId);
                WriteLiteral("_compact_table_body\'));\r\n        var gridFullName = \"");
                Write(gridFullName);
                // ticketDetail remembers the chosen tab and communication mode between detail
                // openings. setCommunicationMode ignores undefined, null or empty modes and stores
                // accepted ones in browser storage when that helper exists.
                WriteLiteral(@""";
        var ticketDetail = {
            selectedTab: LAYOUT_GLOBAL.insiderPreview ? 'CommunicationDiary' : 'communication',
            communicationMode: window.MimerexLocalStorage ? window.MimerexLocalStorage.get(window.MimerexLocalStorage.keys.ticketCommunicationMode) : null
        };

        function setCommunicationMode(tabMode) {
            if (tabMode === undefined || tabMode === null || tabMode === '') {
                return;
            }
            ticketDetail.communicationMode = tabMode;
            if (window.MimerexLocalStorage) {
                window.MimerexLocalStorage.set(window.MimerexLocalStorage.keys.ticketCommunicationMode, tabMode);
            }
        }

        var detailEnabled = '");
                // Write renders a bool as "True" or "False", so detailEnabled becomes a JavaScript
                // boolean. With NoNav unset, it writes 'False' === 'False', and detailEnabled is
                // true. It is false only when NoNav and UseOrdinaryLinks both render as something
                // other than False.
                Write(ViewBag.NoNav ?? (object)false);
                WriteLiteral("\' === \'False\' || \'");
                Write(ContextParameters.UseOrdinaryLinks);
                // getCommandType chooses by selection size. With one row it remembers the key,
                // then returns type 2 with the ticket id for context menus or when the detail is
                // inactive, and type 1 otherwise. With no rows it returns type 1 with the grid
                // name and dashboard flag.
                WriteLiteral(@"' === 'False';

        var commandHandler = new MimerexCommandHandler({
            $grid: gridSettings.$grid,
            $tiles: gridSettings.$tiles,
            additionalContextMenuParams: { forPage: 'Tickets' },
            getCommandType: function (selectedRows, context) {
                var showDashboard = gridFullName == 'Software\\ALC\\Service Desk\\Layout\\Console\\HdTicketListCtrl_AllRequest';
                if (selectedRows.length == 1) {
                    gridSettings.lastSelectedKey = selectedRows[0].rowData.iHdTicketId;
                    var detailActive = context.detailVisible || (detailEnabled && !context.checkBoxUsed);
                    if (context.isContextMenu || !detailActive) {
                        return { type: 2, param1: selectedRows[0].rowData.iHdTicketId, param2: null };
                    } else {
                        return { type: 1, param1: gridFullName, param2: showDashboard };
                    }
                }
                if (selectedRows.length == 0) {
                    return { type: 1, param1: gridFullName, param2: showDashboard };
                }
");
                // For several rows, each row is reduced to flags: missing dates or ids become
                // false through null checks, other fields are coerced with !!, and markBehavior
                // falls back to 0.
                WriteLiteral(@"                        var ticketRows = selectedRows.map(function (r) {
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
                        sectionMainSolver: !!d.SectionMainSolver,
                        anyRole: !!d.HaveAnySectionAnyRole,
                        markBehavior: d.TicketMarkBehavior || 0
                    };");
                // The flag list is sent as a JSON string under type 5; on document ready, a
                // non-zero ticket id opens its detail straight away.
                WriteLiteral("\r\n                });\r\n                return { type: 5, param1: JSON.stringify(ticketRows), param2: null };\r\n            }\r\n        });\r\n\r\n        $(document).ready(function () {\r\n            var ticketId = ");
                // JsonHelper.Encode produces a JavaScript literal, and Html.Raw keeps it from
                // being HTML-encoded a second time.
                Write(Html.Raw(JsonHelper.Encode(Model.TicketId)));
                WriteLiteral(@";
            if (ticketId != 0) {
                gridSettings.openDetail(ticketId);
            }
        });

        window.onload = function (e) {
            var message = '");
                // JavaScriptEncoder escapes quotes and control characters, so the raw output
                // cannot end the single-quoted literal early. A null message becomes an empty
                // string, so the warning check fails.
                Write(Html.Raw(JavaScriptEncoder.Default.Encode(message ?? string.Empty)));
                WriteLiteral("\';\r\n            if (message != null && message != \'\') {\r\n                showWarningAfterTicketsAction(\'");
                // The same encoding is applied to the text passed to
                // showWarningAfterTicketsAction.
                Write(Html.Raw(JavaScriptEncoder.Default.Encode(message ?? string.Empty)));
                // openDetail saves the current tab first, so the new detail opens on the same tab
                // and mode. If the pane is already visible, it is reopened at a default size of
                // 50, and the grid is reinitialised afterwards. The detail-loaded and
                // tabmode-changed events keep ticketDetail current.
                WriteLiteral(@"');
            }
        };
        gridSettings.toggleTileViewsVisibility = function (show) {
            gridSettings.$grid.alvaogrid('toggleTileViewsVisibility', show)
        };

        gridSettings.openDetail = function (key, doNotHighlight) {
            saveTicketTabSettings();
            var detailOptions = getTicketDetailOptions(key, ticketDetail.selectedTab, ticketDetail.communicationMode, gridSettings.isGridShown(), doNotHighlight, false);
            if ($('.layout_body_detail').is(':visible')) {
                detailOptions = $.extend(detailOptions, { defaultSize: 50 });
            }
            $('.layout_body_detail').detail(null, detailOptions);
            gridSettings.$grid.alvaogrid('reinit');
        };

        $('.layout_body_detail').on('detail-loaded', function (e, tab, tabMode) {
            ticketDetail.selectedTab = tab;
            setCommunicationMode(tabMode);
        });

        $('.layout_body_detail').on('tabmode-changed', function (e, tabMode) {
            setCommunicationMode(tabMode);
        });
");
                // A highlight that did not come from a checkbox either opens the detail pane or,
                // when the detail is disabled, navigates to the ticket page with the key as Id.
                // Focus goes back to the element that had it before.
                WriteLiteral("\r\n        gridSettings.$grid.on(\'highlight\', function (e, key, data, checkBoxUsed, doNotHighlight) {\r\n            var origFocus = document.activeElement;\r\n            if (!checkBoxUsed) {\r\n                if (detailEnabled) {\r\n                    gridSettings.openDetail(key, doNotHighlight);\r\n                } else {\r\n                    window.location = CreateUrl(\'");
                // The URL that Url.DefaultAction builds for Ticket/Index is written into the
                // script as the navigation target.
                Write(Url.DefaultAction("Index", "Ticket"));
                // Unhighlighting reopens the detail for the given key only when the pane is
                // visible and showDetail is set, and closes it otherwise. After a multi-select
                // unhighlight, the visible pane is closed when hideDetail is set and reloaded when
                // it is not.
                WriteLiteral(@"', { Id: key }, true);
                }
            }
            if (origFocus)
                origFocus.focus();
        });

        gridSettings.$grid.on('unhighlight', function (e, key, data, checkBoxUsed, showDetail) {
            var origFocus = document.activeElement;
            if ($('.layout_body_detail').is(':visible') && showDetail && key) {
                gridSettings.openDetail(key, true);
            } else {
                $('.layout_body_detail').detail('close', true);
            }
            if (origFocus)
                origFocus.focus();
        });

        gridSettings.$grid.on('unhighlightMultiSelect', function (e, hideDetail) {
            if (hideDetail) {
                var origFocus = document.activeElement;
                if ($('.layout_body_detail').is(':visible')) {
                    $('.layout_body_detail').detail('close', hideDetail);
                    if (origFocus) origFocus.focus();
                }
            } else {
                if ($('.layout_body_detail').is(':visible')) {
                    $('.layout_body_detail').detail('reload');
                }
            }
        });
");
                // Double-click editing is offered only for rows flagged as a solver or section
                // solver; other rows ignore the double-click.
                WriteLiteral("\r\n        gridSettings.$grid.on(\'dblclickRow\', function (e, key, data) {\r\n            if (data.TicketSolverOrSectionOperatorManagerSolver || data.sectionSolver) {\r\n                gridSettings.$grid.alvaogrid(\'editOnDblClick\', \'");
                Write(Url.DefaultAction("Edit", "Ticket"));
                // The edit opens in a drawer with the row's ticket id. saveTicketTabSettings
                // copies the active tab name and its tab mode, when present, into ticketDetail.
                // ticketSelectRow registers a one-time gridLoadCompleted handler before
                // refreshing, so the row is highlighted only after the reload ends.
                WriteLiteral(@"', [{ 'paramName': 'id', 'value': data.iHdTicketId }, { 'paramName': 'useDrawer', 'value': true }]);
            }
        });

        function saveTicketTabSettings() {
            var activeTab = $('.item-detail__detail__tabs .item-detail__detail__tabs__tab-active');
            if (activeTab.length) {
                ticketDetail.selectedTab = activeTab.attr('tab-name');
                var tabMode = activeTab.find('a[data-tabmode]').data('tabmode');
                if (tabMode) {
                    setCommunicationMode(tabMode);
                }
            }
        }

        function ticketSelectRow(id) {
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
        #nullable restore
        /// <summary>
        /// Properties marked RazorInject are filled in by the view activation before ExecuteAsync
        /// runs; their private setters keep page code from replacing them.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<TicketsListModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
