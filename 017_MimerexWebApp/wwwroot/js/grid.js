// The grid plugin the views call ($grid.alvaogrid(...)) and GridSettings, the views' handle on a
// grid. The container (Views/Shared/DisplayTemplates/Grid.cshtml) carries the grid's options and its
// view; the rows come from GridController's callbacks (select, paging, sorting, view commands) as
// table rows (<tr data-key data-row>) with the view's columns, data-row holding the row's values.
// The selection: the selected rows carry the class highlight, their values in $(tr).data('row'); a
// click selects one row, a click on the row's check box (its selectBoxCell) or Ctrl+click adds or
// removes a row. Events on the grid's element: 'highlight' (e, key, rowData, checkBoxUsed) for a row
// selected, 'unhighlight' (e, key, rowData, checkBoxUsed, showDetail) for a row left (showDetail with
// the one row still selected), 'unhighlightMultiSelect' (e, hideDetail) when a click replaces several
// rows or, with hideDetail, when a row added or taken out through its check box or Ctrl+click leaves
// several rows selected (the pages then read the selection from the rows, one detail no longer
// applies), 'dblclickRow' (e, key, rowData) and 'gridLoadCompleted' (e, response) after each load.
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
        this.selected = [];
        var self = this;
        this.$body.on('click', 'tr', function (e) {
            var checkBoxUsed = e.target.type === 'checkbox' || $(e.target).closest('td.selectBoxCell').length > 0;
            if (checkBoxUsed || e.ctrlKey || e.metaKey) self.toggleRow($(this), checkBoxUsed);
            else self.highlightRow($(this), false);
        });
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
                self.data[$tr.data('key')] = $.extend({ key: $tr.data('key') }, $tr.data('row'));
            });
            // the selection check boxes are the user's to click
            $rows.find('td.selectBoxCell input[type=checkbox]').prop('disabled', false);
            self.$body.append($rows);
            self.startRow = (append ? self.startRow : 0) + (resp.rowCount || 0);
            self.$more.prop('hidden', !resp.hasMoreRows);
            self.$el.children('.grid-empty').prop('hidden', self.$body.children().length > 0);
            if (!append) self.keepSelection();
            self.$el.trigger('loaded', [resp]);
            self.$el.trigger('gridLoadCompleted', [resp]);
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

    Grid.prototype.isSelected = function (key) {
        return this.selected.some(function (k) { return String(k) === String(key); });
    };

    Grid.prototype.markRow = function ($tr, on) {
        $tr.toggleClass('highlight highlighted', on);
        $tr.find('td.selectBoxCell input[type=checkbox]').prop('checked', on);
    };

    // Selects the row alone (a click): the rows selected before are left; the row selected already
    // alone is told again only when forced.
    Grid.prototype.highlightRow = function ($tr, checkBoxUsed, doNotHighlight, force) {
        if (!$tr || !$tr.length) return;
        var self = this;
        var key = $tr.data('key');
        if (this.selected.length === 1 && this.isSelected(key)) {
            if (force) this.$el.trigger('highlight', [key, this.data[key], !!checkBoxUsed, !!doNotHighlight]);
            return;
        }
        var before = this.selected;
        this.$body.find('tr.highlight').each(function () { self.markRow($(this), false); });
        this.selected = [];
        if (before.length > 1) {
            this.$el.trigger('unhighlightMultiSelect', [false]);
        } else if (before.length === 1) {
            this.$el.trigger('unhighlight', [before[0], this.data[before[0]], !!checkBoxUsed, false]);
        }
        this.selected = [key];
        this.highlighted = key;
        this.markRow($tr, true);
        this.$el.trigger('highlight', [key, this.data[key], !!checkBoxUsed, !!doNotHighlight]);
    };

    // Adds the row to the selection or takes it out (its check box or Ctrl+click).
    Grid.prototype.toggleRow = function ($tr, checkBoxUsed) {
        if (!$tr || !$tr.length) return;
        var key = $tr.data('key');
        if (!this.isSelected(key)) {
            this.selected.push(key);
            this.highlighted = key;
            this.markRow($tr, true);
            if (this.selected.length > 1) this.$el.trigger('unhighlightMultiSelect', [true]);
            else this.$el.trigger('highlight', [key, this.data[key], !!checkBoxUsed, false]);
            return;
        }
        this.selected = this.selected.filter(function (k) { return String(k) !== String(key); });
        this.markRow($tr, false);
        this.highlighted = this.selected.length ? this.selected[this.selected.length - 1] : null;
        if (this.selected.length > 1) {
            this.$el.trigger('unhighlightMultiSelect', [true]);
        } else if (this.selected.length === 1) {
            this.$el.trigger('unhighlight', [this.highlighted, this.data[this.highlighted], !!checkBoxUsed, true]);
        } else {
            this.$el.trigger('unhighlight', [key, this.data[key], !!checkBoxUsed, false]);
        }
    };

    // After the rows were loaded again: the rows still there stay selected; when none is left, the
    // grid tells that the selection was left.
    Grid.prototype.keepSelection = function () {
        var self = this;
        var before = this.selected;
        this.selected = [];
        $.each(before, function (i, key) {
            var $tr = self.rowByKey(key);
            if ($tr.length) { self.selected.push(key); self.markRow($tr, true); }
        });
        this.highlighted = this.selected.length ? this.selected[this.selected.length - 1] : null;
        if (before.length && !this.selected.length) {
            this.$el.trigger('unhighlight', [before[0], null, false, false]);
        }
    };

    // The selected rows: [{ key, rowData }].
    Grid.prototype.selectedRows = function () {
        var self = this;
        return $.map(this.selected, function (key) { return { key: key, rowData: self.data[key] || { key: key } }; });
    };

    var methods = {
        refresh: function (g) { return g.select(0, false); },
        reinit: function (g) { g.view = g.$el.data('view') || g.view; g.renderHead(); return g.select(0, false); },
        highlight: function (g, key) { g.highlightRow(g.rowByKey(key), false); },
        highlightNoCheck: function (g, key) { g.highlightRow(key && key.jquery ? key : g.rowByKey(key), false, true); },
        selectedRows: function (g) { return g.selectedRows(); },
        highlightForceOpenDetail: function (g, key) { g.highlightRow(g.rowByKey(key), false, false, true); },
        row: function (g, index) { var $tr = g.$body.find('tr').eq(index || 0); return $tr.length ? g.data[$tr.data('key')] : null; },
        editOnDblClick: function (g, url, params) {
            var query = {};
            $.each(params || [], function (i, p) { query[p.paramName] = p.value; });
            window.location = CreateUrl(url, query);
        },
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
    this.$grid = $grid || $();
    this.$tiles = $tiles || $();
    this.lastSelectedKey = null;
    this.$grid.on('highlight', function (e, key) { self.lastSelectedKey = key; });
}

// The selected rows: [{ key, rowData }] (rowData: the row's values by their DB column names).
GridSettings.prototype.selectedRows = function () {
    var grid = this.$grid.data('alvaogrid');
    return grid ? grid.selectedRows() : [];
};

// The value of the column name of each selected row (without a name: each selected row's values).
GridSettings.prototype.GetSelectedProperties = function (name) {
    return $.map(this.selectedRows(), function (r) { return name ? [r.rowData[name]] : r.rowData; });
};

// The row's detail: the views that show one (tickets, objects) open it with its key.
GridSettings.prototype.openDetail = function (key) {
    this.lastSelectedKey = key;
    this.$grid.trigger('detail', [key]);
};

// Whether the rows are shown as the grid (not as tiles).
GridSettings.prototype.isGridShown = function () {
    return this.$grid.is(':visible');
};

GridSettings.prototype.toggleTileViewsVisibility = function (show) {
    this.$grid.alvaogrid('toggleTileViewsVisibility', show);
};
