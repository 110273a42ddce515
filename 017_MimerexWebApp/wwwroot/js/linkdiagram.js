// The relations map: $('#cy').linkDiagram(null, options, fullPage) draws the diagram in #cy with cytoscape
// (its data-diagram: the objects and links as ObjectLinkDiagramModel.JsonDiagram gives them, cytoscape's
// elements), and again, loaded from LinkDiagram/Index, when a relation type is ticked or unticked;
// $('#cy').linkDiagram('saveAsImage') gives the drawn picture as a PNG file.
(function ($) {
    function draw($cy, elements) {
        if ($cy.data('cy')) $cy.data('cy').destroy();
        var cy = cytoscape({
            container: $cy[0], elements: elements, style: [
                { selector: 'node', style: { label: 'data(description)', 'background-image': 'data(icon)', 'background-fit': 'contain', 'background-color': '#fff', 'border-width': 1, 'text-valign': 'bottom', 'text-margin-y': 4, 'font-size': 11 } },
                { selector: 'edge', style: { label: function (e) { return $('<textarea>').html($('<div>').html(e.data('description')).find('strong').text()).val(); }, 'font-size': 9, 'text-background-color': '#fff', 'text-background-opacity': 1, 'curve-style': 'bezier', 'line-color': 'data(color)', 'target-arrow-color': 'data(color)', 'target-arrow-shape': 'data(targetArrowShape)', 'line-style': 'data(style)', 'line-dash-pattern': 'data(stylePattern)' } }
            ]
        });
        cy.layout({ name: 'breadthfirst', circle: true, roots: cy.getElementById(String($cy.closest('.link-diagram').data('objectId'))), padding: 20 }).run();
        $cy.data('cy', cy);
    }

    var methods = {
        init: function ($cy, options) {
            $cy.data('linkDiagramOptions', options || {});
            draw($cy, JSON.parse($cy.attr('data-diagram') || '[]'));
            var $map = $cy.closest('.link-diagram');
            $map.find('input[name="showRelationTypeIds"]').on('change', function () {
                var types = $map.find('input[name="showRelationTypeIds"]:checked').map(function () { return this.value; }).get().join(',');
                $.ajax({ url: AppBase + 'LinkDiagram/Index', data: { id: $map.data('objectId'), viewType: $map.data('viewType'), showRelationTypeIds: types }, cache: false })
                    .done(function (diagram) { if (!diagram.error) draw($cy, typeof diagram === 'string' ? JSON.parse(diagram) : diagram); });
            });
        },
        saveAsImage: function ($cy) {
            $('<a></a>').attr({ href: $cy.data('cy').png({ full: true, bg: '#fff' }), download: ($cy.data('linkDiagramOptions').rootObjectName || 'relations') + '.png' })[0].click();
        }
    };

    $.fn.linkDiagram = function (method, options) {
        return this.each(function () {
            var m = methods[method || 'init'];
            if (m) m($(this), options);
        });
    };
})(jQuery);
