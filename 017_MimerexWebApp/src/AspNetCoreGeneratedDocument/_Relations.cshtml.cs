/*
 * Renders the relations tab of an object detail page: the model's grid through the Grid template
 * with copy and move enabled, then a script that binds a ChildObjectTabDetailHelper to that grid.
 * The helper wraps the grid in GridSettings and gives a MimerexCommandHandler a payload holding
 * this object's ids plus the node, relation and class ids of the selected rows. Its copy, move and
 * edit actions open LinkDiagram dialogs, and its remove action posts to LinkDiagram/Remove; each
 * refreshes the grid when it finishes. Model values are spliced into the script as the text is
 * written, so literal and value order matters.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_AM_Object_Detail__Relations), @"mvc.1.0.view", @"/Views/AM/Object/Detail/_Relations.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    /// <summary>
    /// Typed to ObjectDetailRelationsTabModel, the same model the relations map tab renders from.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"603c75c7ba9092b9c673abc4eba00a8e7b051dbf7f0f479e539776fb0ab56a3d", @"/Views/AM/Object/Detail/_Relations.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksum(@"Sha256", @"3c46c3baf2c536c263d1ec031a7f299845bdb0884230357533b772cc2c138e03", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/AM/Object/Detail/_Relations.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_AM_Object_Detail__Relations : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailRelationsTabModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 7 "/Views/AM/Object/Detail/_Relations.cshtml"
// showCopyMove joins isDetail and hideHeader as extra view data for the Grid template.
Write(Html.DisplayFor(m => m.Grid, "Grid", new { showCopyMove = true, isDetail = true, hideHeader = true }));

#line default
#line hidden
#nullable disable

            // gridS, tabDetailHelper and objectCommands are page globals, shared with any other
            // script on the page that declares the same names.
            WriteLiteral("\r\n\r\n<script language=\"javascript\">\r\n    var gridS;\r\n    function ChildObjectTabDetailHelper() {\r\n        this.gridSelector = \'#\' + escapeJQuerySelector(\'");
#nullable restore
#line 12 "/Views/AM/Object/Detail/_Relations.cshtml"
                                               Write(Model.Grid.SafeName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\');\r\n        this.gridS = new GridSettings($(this.gridSelector), $(\'#");
#nullable restore
#line 13 "/Views/AM/Object/Detail/_Relations.cshtml"
                                                            // Same id scheme as in the tickets tab: a
                                                            // SafeNameForId of 'rel' targets
                                                            // $('#rel_compact_table_body').
                                                            Write(Model.Grid.SafeNameForId);

#line default
#line hidden
#nullable disable
            // Unlike the tickets tab, the command handler here gets no $tiles and no
            // onCommandsRefreshed callback.
            WriteLiteral(@"_compact_table_body'));
        gridS = this.gridS;
        var self = this;

        this.commandHandler = new MimerexCommandHandler({
            $grid: this.gridS.$grid,
            isDetail: true,
            getCommandType: function (selectedRows) {
                var selectedJson = {
                    ClassIds: [");
#nullable restore
#line 21 "/Views/AM/Object/Detail/_Relations.cshtml"
                          // ClassId and ObjectId are written bare into array literals and must
                          // render as JavaScript literals, for example ObjectIds: [40].
                          Write(Model.Info.ClassId);

#line default
#line hidden
#nullable disable
            WriteLiteral("],\r\n                    ObjectIds: [");
#nullable restore
#line 22 "/Views/AM/Object/Detail/_Relations.cshtml"
                           Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral("],\r\n                    ParentObjectId: \'");
#nullable restore
#line 23 "/Views/AM/Object/Detail/_Relations.cshtml"
                                // An empty ParentObjectId turns the written comparison into '' ==
                                // '' ? null : '' and so sends null.
                                Write(Model.Info.ParentObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' == \'\' ? null : \'");
#nullable restore
#line 23 "/Views/AM/Object/Detail/_Relations.cshtml"
                                                                                         Write(Model.Info.ParentObjectId);

#line default
#line hidden
#nullable disable
            // Each selected row adds one entry to each of the three arrays in the same order, so
            // two selected rows give two-element SelectedObjectIds, SelectedEdgeIds and
            // SelectedClassIds that line up by index. The payload goes out as JSON under command
            // type 2033. The off/on pair on the objectsOpenInNewTab namespace leaves one such
            // click handler on the active tab's button however often this script runs.
            WriteLiteral(@"',
                    SelectedObjectIds: selectedRows.map(function(v) { return v.rowData.NodeId; }),
                    SelectedEdgeIds: selectedRows.map(function(v) { return v.rowData.RelationId; }),
                    SelectedClassIds: selectedRows.map(function(v) { return v.rowData.lintClassId; }),
                    IsOnNewPage: !$('.detail').is("":visible""),
                    IsTable: true
                };
                return { type: 2033, param1: JSON.stringify(selectedJson), param2: null };
            }
        });

        $tabSearchButton = $('.item-detail__detail__tabs__tab-active').find('.objects-openInNewTab-button');
        $tabSearchButton.off('click.objectsOpenInNewTab').on('click.objectsOpenInNewTab', function () { self.showInTable(); });
    }

    ChildObjectTabDetailHelper.prototype = {
        copyRelations: function () {
            let self = this;
            let selectedRows = self.gridS.selectedRows();

            ShowModalWindow(CreateUrl(AppBase + 'LinkDiagram/Copy'), { id: selectedRows.length == 0 ? '");
#nullable restore
#line 38 "/Views/AM/Object/Detail/_Relations.cshtml"
                                                                                             // Here ObjectId is quoted, so the dialog id is a
                                                                                             // string; with no row selected the dialog opens for
                                                                                             // this object, otherwise for the first selected
                                                                                             // row's NodeId.
                                                                                             Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' : selectedRows.shift().rowData.NodeId, showAllTypes: true }, function () {\r\n                self.gridS.$grid.alvaogrid(\'refresh\');\r\n            });\r\n        },\r\n        moveRelations: function () {\r\n            let self = this;\r\n            let selectedRows = self.gridS.selectedRows();\r\n\r\n            ShowModalWindow(CreateUrl(AppBase + \'LinkDiagram/Copy\'), { id: selectedRows.length == 0 ? \'");
#nullable restore
#line 46 "/Views/AM/Object/Detail/_Relations.cshtml"
                                                                                                                                                       // Identical to copyRelations except for
                                                                                                                                                       // moveFromOrigin: true in the dialog parameters.
                                                                                                                                                       Write(Model.Info.ObjectId);

#line default
#line hidden
#nullable disable
            // editRelation and removeRelation read the first selected row, so they need at least
            // one selected; removal acts on that single row and only after the Destructive button
            // is chosen. This literal ends mid-word and the next WriteLiteral completes $.ajax, so
            // the two must stay adjacent.
            WriteLiteral("\' : selectedRows.shift().rowData.NodeId, showAllTypes: true, moveFromOrigin: true }, function () {\r\n                self.gridS.$grid.alvaogrid(\'refresh\');\r\n            });\r\n        },\r\n        editRelation: function () {\r\n            let self = this;\r\n            let selectedRows = self.gridS.selectedRows();\r\n\r\n            ShowModalWindow(CreateUrl(AppBase + \'LinkDiagram/Edit\'), { relationId: selectedRows.shift().rowData.RelationId, showAllTypes: true }, function () {\r\n                self.gridS.$grid.alvaogrid(\'refresh\');\r\n            });\r\n        },\r\n        removeRelation: function () {\r\n            let self = this;\r\n            let selectedRows = self.gridS.selectedRows();\r\n\r\n            ShowModalDialog([\r\n                    DialogButtonFactory.Destructive(),\r\n                    DialogButtonFactory.CancelDestructive()\r\n                ], Localization.ReallyWantToDeleteRelation, Localization.Warning, function (result) {\r\n                if (result === DialogButtons.Destructive) {\r\n                    $.a");
            WriteLiteral(@"jax({
                        url: CreateUrl(AppBase + ""LinkDiagram/Remove"", { id: selectedRows.shift().rowData.RelationId }),
                        type: 'POST',
                        success: function () {
                            self.gridS.$grid.alvaogrid('refresh');
                        }
                    });
                }
            });
        }
    }
    var tabDetailHelper;
    var objectCommands;

    if (""undefined"" === typeof $) {
        window.onload = function () {
            tabDetailHelper = new ChildObjectTabDetailHelper();
            if ($('.objectsContent').length < 1) {
                objectCommands = $('.item-detail__detail').objectCommands();
            }
        };
    } else {
        tabDetailHelper = new ChildObjectTabDetailHelper();
        if ($('.objectsContent').length < 1) {
            objectCommands = $('.item-detail__detail').objectCommands();
        }
    }
</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled by the Razor activator before ExecuteAsync; Html renders the grid above.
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
        public IHtmlHelper<Mimerex.WebApp.Models.AM.Object.Detail.ObjectDetailRelationsTabModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
