// The grid plugin the views call ($grid.alvaogrid(...)) and GridSettings, the views' handle on a
// grid. The container (Views/Shared/DisplayTemplates/Grid.cshtml) carries the grid's options and its
// view; the rows come from GridController's callbacks (select, paging, sorting, view commands) as
// table rows (<tr data-key>) with the view's columns.
(function ($) {
    function Grid($el) {
        this.$el = $el;
        this.url = $el.data('url');
        this.options = $el.data('options') || {};
        this.view = $el.data('view') || { Columns: [] };
        this.parameters = $.extend({}, $el.data('parameters'));
        this.data = {};
        this.startRow = 0;
        this.$body = $el.find('tbody').first();
        this.$head = $el.find('thead tr').first();
        this.$more = $el.find('.grid-more');
        this.highlighted = null;
        var self = this;
        this.$body.on('click', 'tr', function (e) { self.highlightRow($(this), e.target.type === 'checkbox'); });
        this.$body.on('dblclick', 'tr', function () {
            var key = $(this).data('key');
            self.$el.trigger('dblclickRow', [key, self.data[key]]);
        });
        this.$head.on('click', 'th', function () { self.sortBy($(this).index()); });
        this.$more.on('click', function () { self.select(self.startRow, true); });
        this.renderHead();
    }

    Grid.prototype.renderHead = function () {
        var $tr = this.$head.empty();
        $.each(this.view.Columns || [], function (i, c) {
            $('<th>').text(c.Definition.Caption || '').appendTo($tr);
        });
    };

    Grid.prototype.fields = function () {
        return $.map(this.view.Columns || [], function (c) {
            return { id: c.Definition.Id, dbName: c.Definition.DisplayDbColumn, width: c.Width, filter: c.Filter,
                     sort: c.Sort ? c.Sort.Direction : 0, sortOrder: c.Sort ? c.Sort.Order : -1, valuesFilter: c.ValuesFilter };
        });
    };

    // Posts a callback of the grid and gives the parsed answer.
    Grid.prototype.callback = function (callback, command, extra, startRow) {
        var model = {
            name: this.options.className, callback: callback, command: command, startRow: startRow || 0,
            viewId: this.view.ViewId, viewName: this.view.Name, viewIndex: this.view.Index || 0,
            filterActive: !!this.view.FilterActive, unpinned: !!this.view.Unpinned,
            additionalData: $.extend({}, this.parameters, extra || {}), fields: this.fields()
        };
        return $.ajax({ url: this.url, type: 'POST', contentType: 'application/json', data: JSON.stringify(model), dataType: 'json' });
    };

    Grid.prototype.select = function (startRow, append, command, extra) {
        var self = this;
        return this.callback('select', command, extra, startRow).then(function (resp) {
            if (resp.view) { self.view = resp.view; self.renderHead(); }
            if (!append) { self.$body.empty(); self.data = {}; }
            var $rows = $(resp.rowsHtml || '');
            $rows.filter('tr').each(function () {
                var $tr = $(this);
                self.data[$tr.data('key')] = { key: $tr.data('key') };
            });
            self.$body.append($rows);
            self.startRow = (append ? self.startRow : 0) + (resp.rowCount || 0);
            self.$more.prop('hidden', !resp.hasMoreRows);
            self.$el.trigger('loaded', [resp]);
            return resp;
        });
    };

    Grid.prototype.sortBy = function (index) {
        var c = (this.view.Columns || [])[index];
        if (!c) return;
        var asc = !(c.Sort && c.Sort.Direction === 1);
        $.each(this.view.Columns, function (i, o) { o.Sort = { Direction: 0, Order: -1 }; });
        c.Sort = { Direction: asc ? 1 : 2, Order: 0 };
        this.select(0, false);
    };

    Grid.prototype.rowByKey = function (key) {
        return this.$body.find('tr').filter(function () { return String($(this).data('key')) === String(key); }).first();
    };

    Grid.prototype.highlightRow = function ($tr, checkBoxUsed, doNotHighlight) {
        if (!$tr || !$tr.length) return;
        var key = $tr.data('key');
        if (this.highlighted !== null && this.highlighted !== key) {
            this.$body.find('tr.highlighted').removeClass('highlighted');
            this.$el.trigger('unhighlight', [this.highlighted, this.data[this.highlighted], checkBoxUsed]);
        }
        this.highlighted = key;
        $tr.addClass('highlighted');
        this.$el.trigger('highlight', [key, this.data[key], !!checkBoxUsed, !!doNotHighlight]);
    };

    var methods = {
        refresh: function (g) { return g.select(0, false); },
        reinit: function (g) { g.view = g.$el.data('view') || g.view; g.renderHead(); return g.select(0, false); },
        highlight: function (g, key) { g.highlightRow(g.rowByKey(key), false); },
        highlightNoCheck: function (g, key) { g.highlightRow(key && key.jquery ? key : g.rowByKey(key), false, true); },
        highlightForceOpenDetail: function (g, key) { g.highlightRow(g.rowByKey(key), false); },
        row: function (g, index) { var $tr = g.$body.find('tr').eq(index || 0); return $tr.length ? g.data[$tr.data('key')] : null; },
        editOnDblClick: function (g, url) { window.location = url; },
        parameter: function (g, name, value) {
            if (value === undefined) return g.parameters[name];
            g.parameters[name] = value;
        },
        toggleTileViewsVisibility: function (g, show) { g.options.hiddenTileViews = !show; },
        command: function (g, command, extra) { return g.select(0, false, command, extra); }
    };

    $.fn.alvaogrid = function (method) {
        var args = Array.prototype.slice.call(arguments, 1);
        var result;
        this.each(function () {
            var $el = $(this);
            var grid = $el.data('alvaogrid');
            if (!grid) {
                grid = new Grid($el);
                $el.data('alvaogrid', grid);
                if (typeof method !== 'string') {
                    grid.select(0, false, 'show', { __setViewId: grid.view.ViewId });
                    return;
                }
            }
            if (typeof method === 'string' && methods[method]) {
                result = methods[method].apply(null, [grid].concat(args));
            }
        });
        return result === undefined ? this : result;
    };
})(jQuery);

// The views' handle on a grid: its element, its tiles, the selected rows and the row detail.
function GridSettings($grid, $tiles) {
    var self = this;
    this.$grid = $grid;
    this.$tiles = $tiles || $();
    this.selectedRows = [];
    this.lastSelectedKey = null;
    this.isGridShown = true;
    $grid.on('highlight', function (e, key) {
        self.lastSelectedKey = key;
        if (self.selectedRows.indexOf(key) < 0) self.selectedRows = [key];
    });
    $grid.on('unhighlight', function () { self.selectedRows = []; });
}

// The data of the selected rows.
GridSettings.prototype.GetSelectedProperties = function () {
    var grid = this.$grid.data('alvaogrid');
    return $.map(this.selectedRows, function (key) { return grid && grid.data[key] ? grid.data[key] : { key: key }; });
};

// The row's detail: the views that show one (tickets, objects) open it with its key.
GridSettings.prototype.openDetail = function (key) {
    this.lastSelectedKey = key;
    this.$grid.trigger('detail', [key]);
};

GridSettings.prototype.toggleTileViewsVisibility = function (show) {
    this.$grid.alvaogrid('toggleTileViewsVisibility', show);
};
