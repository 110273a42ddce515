// The data queries' commands (CommandGroupService.SelectedDataQueryGroup: Enable/Disable, Delete) as
// gridHelper: on the list (the compiled Views/Admin/DataQueries/Index makes
// `new DataQueriesHelper(gridName, null, hideSettings)`) they act on the selected rows, which also ask
// for their commands (DataQueriesIndex) and open their detail; on a query's own page
// (Views/Admin/DataQuery/Index: `new DataQueriesHelper(null, id)`) on that query.
function DataQueriesHelper(gridName, queryId, hideSettings) {
    this.queryId = queryId;
    this.hideSettings = hideSettings;
    this.gridSettings = null;
    if (!gridName) return;

    var gridSettings = this.gridSettings = new GridSettings($('#' + escapeJQuerySelector(gridName)));
    this.commandHandler = new MimerexCommandHandler({
        $grid: gridSettings.$grid,
        getCommandType: function (selectedRows) {
            var helper = { QueryId: null, Enabled: false, SelectedCount: selectedRows.length, ShowNew: true };
            if (selectedRows.length > 0) {
                helper.QueryId = selectedRows[0].rowData.id;
                helper.Enabled = selectedRows[0].rowData.IsEnabled == true;
            }
            return { type: 1086, param1: JSON.stringify(helper), param2: null };
        }
    });

    // Enable/Disable changes the selected rows' state: their commands follow it after each reload.
    var commandHandler = this.commandHandler;
    gridSettings.$grid.on('gridLoadCompleted', function () {
        if (gridSettings.selectedRows().length) commandHandler.refreshCommands();
    });
    gridSettings.$grid.on('highlight', function (e, key, data, checkBoxUsed) {
        $('.layout_body_detail').detail(null, {
            detailUrl: CreateUrl(AppBase + 'DataQuery/Detail', { id: key }),
            newPageUrl: CreateUrl(AppBase + 'DataQuery/Index', { id: key }),
            gridSettings: gridSettings,
            checkBoxUsed: checkBoxUsed
        });
    });
    gridSettings.$grid.on('unhighlight', function (e, key, data, checkBoxUsed, showDetail) {
        if (showDetail != true) $('.layout_body_detail').detail('close', true);
    });
    gridSettings.$grid.on('unhighlightMultiSelect', function (e, hideDetail) {
        $('.layout_body_detail').detail('close', hideDetail);
    });
    gridSettings.$grid.on('dblclickRow', function (e, key) {
        window.location.href = CreateUrl(AppBase + 'DataQuery/Index', { id: key });
    });
}

DataQueriesHelper.prototype = {
    // The selected queries' ids, or the page's query.
    selectedIds: function () {
        if (!this.gridSettings) return [this.queryId];
        return $.map(this.gridSettings.$grid.find('.highlight'), function (item) { return $(item).data('row').id; });
    },
    refresh: function () {
        if (this.gridSettings) {
            $('.layout_body_detail').detail('reload');
            this.gridSettings.$grid.alvaogrid('refresh');
        } else {
            location.reload();
        }
    },
    // DataQueries/EnableOrDisable answers nothing, or the reason a query can't be enabled.
    enableDataQuery: function (enable) {
        var self = this, ids = this.selectedIds();
        if (!ids.length) return;
        $.ajax({ type: 'POST', url: AppBase + 'DataQueries/EnableOrDisable', data: { ids: ids, enable: enable }, traditional: true }).done(function (message) {
            if (message) ShowModalDialog([DialogButtonFactory.Confirm()], message, Localization['Warning']);
            self.refresh();
        });
    },
    deleteQuery: function () {
        var self = this, ids = this.selectedIds();
        if (!ids.length) return;
        ShowModalDialog([
            DialogButtonFactory.Destructive(),
            DialogButtonFactory.CancelDestructive()
        ], Localization.AreYouSureYouWantToDeleteAllSelectedItems, Localization['Warning'], function (result) {
            if (result !== DialogButtons.Destructive) return;
            $.ajax({ type: 'POST', url: AppBase + 'DataQueries/Delete', data: { ids: ids }, traditional: true }).done(function () {
                if (self.gridSettings) {
                    $('.layout_body_detail').detail('close', true);
                    self.gridSettings.$grid.alvaogrid('refresh');
                } else {
                    window.location.href = AppBase + 'DataQueries';
                }
            });
        });
    }
};
