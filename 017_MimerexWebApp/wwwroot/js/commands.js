// The command bar of a grid page: MimerexCommandHandler asks the page which commands fit the selected
// rows (its getCommandType gives the type and parameters) and loads them from the Commands controller
// (ContextMenuJson) when the selection changes or the page asks (refreshCommands).
function MimerexCommandHandler(options) {
    var self = this;
    this.options = options;
    this.commands = [];
    options.$grid.on('highlight unhighlight', function () { self.refreshCommands(); });
}

// The highlighted rows with their data (the grid keeps each row's key and values it was sent).
MimerexCommandHandler.prototype.selectedRows = function () {
    var grid = this.options.$grid.data('alvaogrid');
    if (!grid || grid.highlighted === null) return [];
    return [{ key: grid.highlighted, rowData: grid.data[grid.highlighted] || {} }];
};

MimerexCommandHandler.prototype.refreshCommands = function (context) {
    var self = this;
    var command = this.options.getCommandType(this.selectedRows(), $.extend({ detailVisible: false, checkBoxUsed: false, isContextMenu: false }, context || {}));
    if (!command) return $.Deferred().resolve().promise();
    var data = { type: command.type, param1: command.param1 || '', param2: command.param2 || '', param3: command.param3 || '' };
    $.each(this.options.additionalContextMenuParams || {}, function (name, value) {
        data['additionalParameters[' + name + ']'] = value;
    });
    return $.post(AppBase + 'Commands/ContextMenuJson', data).then(function (result) {
        self.commands = result.Commands || [];
        self.options.$grid.trigger('commands', [self.commands]);
        return self.commands;
    });
};

// Loads the commands of a page kind (CommandsForPage, by number) for the selection given (param1,
// param2: an id, -1 for several, 0 for none, or the selection as JSON) and hands them to $grid (or the
// document) as its 'commands' event, as MimerexCommandHandler does.
function getNewCommands(type, param1, param2, $grid) {
    var data = { type: type, param1: param1 === null || param1 === undefined ? '' : param1, param2: param2 === null || param2 === undefined ? '' : param2 };
    return $.post(AppBase + 'Commands/ContextMenuJson', data).then(function (result) {
        var commands = result.Commands || [];
        ($grid && $grid.length ? $grid : $(document)).trigger('commands', [commands]);
        return commands;
    });
}

// The same for a detail's tab (its selection sent as JSON).
function getNewCommandsForDetail(type, param1, param2, $grid) {
    return getNewCommands(type, param1, param2, $grid);
}
