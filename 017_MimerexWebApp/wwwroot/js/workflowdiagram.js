// mxGraph's settings, which mxClient reads as it loads (this file comes before it in the mxgraph bundle):
// the diagram uses none of mxGraph's resource bundles or style sheets, so none is fetched from its base
// path.
var mxLoadResources = false;
var mxLoadStylesheets = false;

// A process's workflow drawn as a diagram (Process/Workflow): new WorkflowDiagram(options).draw(container,
// xml) draws the states and their transitions that WorkflowDiagramModel.GenerateDiagramXml gives (its
// cells' styles named below), laid out from the top down; a state double-clicked opens its form
// (createOrEditState).
function WorkflowDiagram(options) {
    this.options = options || {};
}

WorkflowDiagram.styles = {
    endStateStyle: { fillColor: '#0f6cbd', strokeColor: '#0f6cbd', fontColor: '#ffffff' },
    endApprovalStateStyle: { fillColor: '#0f6cbd', strokeColor: '#bc4b09', strokeWidth: 3, fontColor: '#ffffff' },
    commonStyle: { fillColor: '#ffffff', strokeColor: '#0f6cbd', fontColor: '#242424' },
    commonApprovalStateStyle: { fillColor: '#fdf6f3', strokeColor: '#bc4b09', fontColor: '#242424' },
    uncommonStyle: { fillColor: '#f5f5f5', strokeColor: '#8a8a8a', dashed: 1, fontColor: '#242424' },
    uncommonApprovalStateStyle: { fillColor: '#fdf6f3', strokeColor: '#bc4b09', dashed: 1, fontColor: '#242424' },
    normalEdge: { strokeColor: '#8a8a8a' },
    happyEdge: { strokeColor: '#0f6cbd', strokeWidth: 2 },
    approvedEdge: { strokeColor: '#107c10', strokeWidth: 2 },
    approvalEdge: { strokeColor: '#c50f1f', dashed: 1 },
    allEdge: { strokeColor: '#8a8a8a', dashed: 1 },
    autoClose: { strokeColor: '#0f6cbd', dashed: 1 }
};

WorkflowDiagram.prototype.draw = function (container, xml) {
    var options = this.options;
    var graph = new mxGraph(container);
    graph.setEnabled(false);
    graph.setHtmlLabels(true);
    graph.setResizeContainer(true);
    graph.border = 20;
    var stylesheet = graph.getStylesheet();
    $.each(WorkflowDiagram.styles, function (name, style) {
        stylesheet.putCellStyle(name, $.extend({ rounded: 1, whiteSpace: 'wrap', fontSize: 13 }, style));
    });

    var parent = graph.getDefaultParent();
    var states = {};
    var cells = mxUtils.parseXml(xml).documentElement.childNodes;
    graph.getModel().beginUpdate();
    try {
        $.each(cells, function (i, cell) {
            if (cell.getAttribute('vertex') !== '1') return;
            var geometry = cell.getElementsByTagName('mxGeometry')[0];
            var vertex = graph.insertVertex(parent, null, cell.getAttribute('value'), 0, 0,
                +geometry.getAttribute('width'), +geometry.getAttribute('height'), cell.getAttribute('style'));
            vertex.state = { id: +cell.getAttribute('id'), order: +cell.getAttribute('order'), processId: +cell.getAttribute('processId') };
            states[cell.getAttribute('id')] = vertex;
        });
        $.each(cells, function (i, cell) {
            var source = states[cell.getAttribute('source')], target = states[cell.getAttribute('target')];
            if (cell.getAttribute('edge') !== '1' || !source || !target) return;
            graph.insertEdge(parent, null, cell.getAttribute('label'), source, target, cell.getAttribute('style'));
        });
        new mxHierarchicalLayout(graph, mxConstants.DIRECTION_NORTH).execute(parent);
    } finally {
        graph.getModel().endUpdate();
    }

    graph.addListener(mxEvent.DOUBLE_CLICK, function (sender, evt) {
        var cell = evt.getProperty('cell');
        if (cell && cell.state) createOrEditState(cell.state.processId, cell.state.id, cell.state.order, options.isPopup);
    });
    this.graph = graph;
    return graph;
};
