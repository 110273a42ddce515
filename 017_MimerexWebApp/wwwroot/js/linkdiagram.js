// The relations map: $('#cy').linkDiagram(null, options, fullPage) draws the diagram in #cy with cytoscape
// (its data-diagram: the objects and links as ObjectLinkDiagramModel.JsonDiagram gives them, cytoscape's
// elements), and again, loaded from LinkDiagram/Index, when a relation type is ticked or unticked;
// $('#cy').linkDiagram('saveAsImage') gives the drawn picture as a PNG file.
// A node or a link tapped is the map's selection: the page shows its commands (CommandsForPage
// LinkDiagramObjectSelected with the object's id, LinkDiagramEdgeSelected with the relation's id,
// LinkDiagramIndex with nothing selected), which call $('#cy').linkDiagram('createRelation' | 'copyRelations'
// | 'moveRelations') for the selected object and ('editRelation' | 'removeRelation') for the selected link:
// LinkDiagramController's Edit, Copy (moveFromOrigin for a move) and Remove; the map is drawn again after.
(function ($) {
    var LinkDiagramIndex = 2004, LinkDiagramObjectSelected = 2007, LinkDiagramEdgeSelected = 2008;

    // Draws the elements; drawn again (redraw), the selection it had is gone, and so are its commands.
    function draw($cy, elements, redraw) {
        if ($cy.data('cy')) $cy.data('cy').destroy();
        var cy = cytoscape({
            container: $cy[0], elements: elements, style: [
                { selector: 'node', style: { label: 'data(description)', 'background-image': 'data(icon)', 'background-fit': 'contain', 'background-color': '#fff', 'border-width': 1, 'text-valign': 'bottom', 'text-margin-y': 4, 'font-size': 11 } },
                { selector: 'edge', style: { label: function (e) { return $('<textarea>').html($('<div>').html(e.data('description')).find('strong').text()).val(); }, 'font-size': 9, 'text-background-color': '#fff', 'text-background-opacity': 1, 'curve-style': 'bezier', 'line-color': 'data(color)', 'target-arrow-color': 'data(color)', 'target-arrow-shape': 'data(targetArrowShape)', 'line-style': 'data(style)', 'line-dash-pattern': 'data(stylePattern)' } },
                { selector: ':selected', style: { 'border-width': 3, 'border-color': '#0f6cbd', 'line-color': '#0f6cbd', 'target-arrow-color': '#0f6cbd' } }
            ]
        });
        cy.layout({ name: 'breadthfirst', circle: true, roots: cy.getElementById(String($cy.closest('.link-diagram').data('objectId'))), padding: 20 }).run();
        $cy.data('cy', cy);
        cy.on('select unselect', function () { selectionChanged($cy); });
        if (redraw) selectionChanged($cy);
    }

    // The selection's commands: those of the selected object or link, or the map's own.
    function selectionChanged($cy) {
        if (typeof getNewCommands !== 'function') return;
        var selected = $cy.data('cy').$(':selected');
        var node = selected.nodes().first(), edge = selected.edges().first();
        if (node.length) getNewCommands(LinkDiagramObjectSelected, node.id(), null);
        else if (edge.length) getNewCommands(LinkDiagramEdgeSelected, edge.data('edgeId'), null);
        else getNewCommands(LinkDiagramIndex, null, null);
    }

    // Draws the map again from LinkDiagram/Index with the relation types ticked.
    function reload($cy) {
        var $map = $cy.closest('.link-diagram');
        var types = $map.find('input[name="showRelationTypeIds"]:checked').map(function () { return this.value; }).get().join(',');
        return $.ajax({ url: AppBase + 'LinkDiagram/Index', data: { id: $map.data('objectId'), viewType: $map.data('viewType'), showRelationTypeIds: types }, cache: false })
            .done(function (diagram) { if (!diagram.error) draw($cy, typeof diagram === 'string' ? JSON.parse(diagram) : diagram, true); });
    }

    function selectedNodeId($cy) {
        return $cy.data('cy').$('node:selected').first().id();
    }

    function selectedRelationId($cy) {
        return $cy.data('cy').$('edge:selected').first().data('edgeId');
    }

    var methods = {
        init: function ($cy, options) {
            $cy.data('linkDiagramOptions', options || {});
            draw($cy, JSON.parse($cy.attr('data-diagram') || '[]'));
            $cy.closest('.link-diagram').find('input[name="showRelationTypeIds"]').on('change', function () { reload($cy); });
        },
        saveAsImage: function ($cy) {
            $('<a></a>').attr({ href: $cy.data('cy').png({ full: true, bg: '#fff' }), download: ($cy.data('linkDiagramOptions').rootObjectName || 'relations') + '.png' })[0].click();
        },
        createRelation: function ($cy) {
            ShowModalWindow(CreateUrl(AppBase + 'LinkDiagram/Edit'), { id: selectedNodeId($cy), showAllTypes: true }, function (answer) {
                if (answer && answer.error) ShowModalDialog([DialogButtonFactory.Confirm()], answer.error, Localization.Warning);
                reload($cy);
            });
        },
        copyRelations: function ($cy) {
            ShowModalWindow(CreateUrl(AppBase + 'LinkDiagram/Copy'), { id: selectedNodeId($cy), showAllTypes: true }, function () {
                reload($cy);
            });
        },
        moveRelations: function ($cy) {
            ShowModalWindow(CreateUrl(AppBase + 'LinkDiagram/Copy'), { id: selectedNodeId($cy), showAllTypes: true, moveFromOrigin: true }, function () {
                reload($cy);
            });
        },
        editRelation: function ($cy) {
            ShowModalWindow(CreateUrl(AppBase + 'LinkDiagram/Edit'), { relationId: selectedRelationId($cy), showAllTypes: true }, function () {
                reload($cy);
            });
        },
        removeRelation: function ($cy) {
            var relationId = selectedRelationId($cy);
            ShowModalDialog([
                DialogButtonFactory.Destructive(),
                DialogButtonFactory.CancelDestructive()
            ], Localization.ReallyWantToDeleteRelation, Localization.Warning, function (result) {
                if (result === DialogButtons.Destructive) {
                    $.ajax({
                        url: CreateUrl(AppBase + 'LinkDiagram/Remove', { id: relationId }),
                        type: 'POST',
                        success: function () {
                            reload($cy);
                        }
                    });
                }
            });
        }
    };

    $.fn.linkDiagram = function (method, options) {
        return this.each(function () {
            var m = methods[method || 'init'];
            if (m) m($(this), options);
        });
    };
})(jQuery);
