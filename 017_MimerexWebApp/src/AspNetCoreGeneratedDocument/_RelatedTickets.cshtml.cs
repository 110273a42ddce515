/*
 * Renders the related-tickets tab of an object detail page: first the model's grid through the
 * Grid display template, then a script that wires that grid to client-side commands. The script
 * defines TabDetailHelper, which wraps the grid in GridSettings and registers a
 * MimerexCommandHandler whose payload carries this object's class, object and parent ids plus data
 * from the selected rows. The helper also exposes handlers that add or remove ticket relations and
 * open ticket templates. Server values from Model.Info and Model.Grid and the action URLs are
 * spliced into the script text in the order it is written, so each Write must stay between the
 * literals that quote it.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail__RelatedTickets), @"mvc.1.0.view", @"/Views/AM/Object/Detail/_RelatedTickets.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mimerex.WebApp.Infrastructure;

    /// <summary>
    /// The view is typed to ObjectDetailRelatedTicketsTabModel and carries SHA-256 checksums of its
    /// own source and of _ViewImports, keyed to the view path.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"02a61ea73c2cf0718084a6bddf3b86d8faf3affffaf92b88533c53749cfb12bd", @"/Views/AM/Object/Detail/_RelatedTickets.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/AM/Object/Detail/_RelatedTickets.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_AM_Object_Detail__RelatedTickets : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailRelatedTicketsTabModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole tab in one fixed pass of literals and model values; nothing is awaited,
        /// so the task completes synchronously.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 7 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
// The anonymous object reaches the Grid template as extra view data, so isDetail and hideHeader
// are flags read there, not members of the model.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { isDetail = true, hideHeader = true }));

#line default
#line hidden
#nullable disable

            // From here to the closing script tag the output is one JavaScript program built piece
            // by piece; gridS and the later tabDetailHelper and objectCommands are page globals,
            // so any other script on the page declaring the same names shares them.
            WriteLiteral("\r\n\r\n<script language=\"javascript\">\r\n    var gridS;\r\n    function TabDetailHelper() {\r\n        this.gridSelector = \'#\'+escapeJQuerySelector(\'");
#nullable restore
#line 12 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                               // Write HTML-encodes SafeName before it lands inside
                                               // the quoted argument to escapeJQuerySelector, and
                                               // the result is prefixed with '#'.
                                               Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
#nullable restore
#line 13 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                                            // SafeNameForId names the compact table body, so a
                                                            // value of 'grid1' makes the second GridSettings
                                                            // argument $('#grid1_compact_table_body').
                                                            Write(Model.Grid.SafeNameForId);

#line default
#line hidden
#nullable disable
            // getCommandType receives the selected rows and rebuilds the payload on every call, so
            // it reflects the selection passed in at that moment.
            WriteLiteral(@"_compact_table_body'));
        gridS = this.gridS;
        var self = this;

        this.commandHandler = new MimerexCommandHandler({
            $grid: this.gridS.$grid,
            $tiles: this.gridS.$tiles,
            isDetail: true,
            getCommandType: function (selectedRows) {
                var selectedJson = {
                    ClassIds: [");
#nullable restore
#line 22 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                          // ClassId and ObjectId are written unquoted inside array brackets, so
                          // they must render as JavaScript literals; a ClassId of 12 gives
                          // ClassIds: [12].
                          Write(Model.Info.ClassId);

#line default
#line hidden
#nullable disable
            WriteLiteral("],\r\n                    ObjectIds: [");
#nullable restore
#line 23 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                           Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral("],\r\n                    ParentObjectId: \'");
#nullable restore
#line 24 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                // ParentObjectId is written twice into a JavaScript comparison: an
                                // empty value yields '' == '' ? null : '' and so null, while 'abc'
                                // yields 'abc'.
                                Write(Model.Info.ParentObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' == \'\' ? null : \'");
#nullable restore
#line 24 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                                                                         Write(Model.Info.ParentObjectId);

#line default
#line hidden
#nullable disable
            // TicketId is the iHdTicketId of the single selected row, and 0 when none or several
            // are selected; IsOnNewPage is true when no .detail element is visible. The payload
            // travels as JSON text in param1 under the fixed command type 2002, and every command
            // refresh re-runs ticketTags.
            WriteLiteral(@"',
                    TicketsCount: selectedRows.length,
                    TicketId: selectedRows.length === 1 ? selectedRows[0].rowData.iHdTicketId : 0,
                    IsOnNewPage: !$('.detail').is("":visible"")
                };
                return { type: 2002, param1: JSON.stringify(selectedJson), param2: null };
            },
            onCommandsRefreshed: function () {
                self.ticketTags();
            }
        });
    };

    TabDetailHelper.prototype = {
        addTicketRelation() {
            ShowModalWindow('");
#nullable restore
#line 39 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                       // The add dialog opens at the AddTicketRelation action of the Object
                       // controller with this object's id.
                       Write(Url.DefaultAction("AddTicketRelation", "Object"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\', { objectId: ");
#nullable restore
#line 39 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                                                  Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@" });
        },
        ticketTags() {
            tagSelectionForMultiselect('");
#nullable restore
#line 42 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                  // Hands the grid's id-safe name to tagSelectionForMultiselect
                                  // each time the command handler reports refreshed commands.
                                  Write(Model.Grid.SafeNameForId);

#line default
#line hidden
#nullable disable
            // With no rows selected this does nothing. The confirmation text is singular for one
            // row and plural for more. The ids are sent comma-joined in a POST, so [5, 9] becomes
            // "5, 9". The grid refreshes only in the success callback.
            WriteLiteral(@"');
        },
        removeTicketRelation() {
            var self = this;
            var rows = self.gridS.selectedRows();
            var ids = [];
            if (rows.length > 0) {
                $.each(rows, function (index, item) {
                    ids.push(item.rowData.iHdTicketId);
                });
				var warningText = Localization['ReallyWantToDeleteRelation'];
				if(rows.length > 1){
					warningText = Localization['ReallyWantToRemoveRelations'];
				}
                ShowModalDialog([
                    DialogButtonFactory.Destructive(),
                    DialogButtonFactory.CancelDestructive()
                ], warningText, Localization['Warning'], function (result, params) {
                    if (result === DialogButtons.Destructive) {
                        $.post('");
#nullable restore
#line 62 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                           // The removal POST targets the RemoveTicketRelation action and also
                           // carries the token returned by antiForgeryToken().
                           Write(Url.DefaultAction("RemoveTicketRelation", "Object"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\', { objectId: ");
#nullable restore
#line 62 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                                                          Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@", ticketIds: ids.join("", ""), __RequestVerificationToken: antiForgeryToken() },
                            function () {
                                self.gridS.$grid.alvaogrid('refresh');
                            }
                        );
                    }
                });
            }
        },
        relatedTemplates() {
            var shimmerOptions = {
                win: window.open("""", '_blank'),
                url: CreateUrl('");
#nullable restore
#line 76 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                           // A blank tab is opened first and passed to loadingShimmer together
                           // with the TicketTemplates index URL, built by CreateUrl with this
                           // object's id.
                           Write(Url.DefaultAction("Index", "TicketTemplates"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\', { objectId: ");
#nullable restore
#line 76 "/Views/AM/Object/Detail/_RelatedTickets.cshtml"
                                                                                   Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            // If jQuery is not yet defined, setup waits for window.onload, and that assignment
            // replaces any earlier onload handler; objectCommands is attached only when the page
            // has no .objectsContent element.
            WriteLiteral(@" }, false),
                isPopup: false
            }
            loadingShimmer(null, shimmerOptions);
        }
    }
    var tabDetailHelper;
    var objectCommands;

    if (""undefined"" === typeof $) {
        window.onload = function () {
            tabDetailHelper = new TabDetailHelper();
            if ($('.objectsContent').length < 1) {
                objectCommands = $('.item-detail__detail').objectCommands();
            }
        };
    } else {
        tabDetailHelper = new TabDetailHelper();
        if ($('.objectsContent').length < 1) {
            objectCommands = $('.item-detail__detail').objectCommands();
        }
    }
</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are set by the Razor activator before ExecuteAsync runs; Url builds the
        /// action links above and Html renders the grid.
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
        public IHtmlHelper<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailRelatedTicketsTabModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
