// The commands of a page's selection. MimerexCommandHandler asks the page which commands fit the
// selected rows (its getCommandType gives the type and parameters), loads them from the Commands
// controller (ContextMenuJson) when the selection changes or the page asks (refreshCommands) and shows
// the groups it gets: in the command bar beside the page's own commands (replaced at each change) and,
// on a row's right-click, as the row's context menu (the markup of Views/Shared/Commands/_ContextMenu);
// then it calls the page's onCommandsRefreshed, if the page gives one.
// getNewCommands/getNewCommandsForDetail do the same for a page kind given by the page.
// Where they show: a grid inside a record's detail (.item-detail, e.g. a detail's tab) shows them in
// that detail's command bar (.item-detail__commands), any other grid, or none, in the page's bar (the
// layout's .layout__commands); each bar's selection commands are in its .commands__selection.
// A command runs its onClick; one with an address (href) opens it as the bar's commands do (unless
// its onClick opened it already: a popup, the drawer); one with children opens them.
function MimerexCommandHandler(options) {
    var self = this;
    this.options = options;
    this.commands = [];
    // A row selected through its check box is in context.checkBoxUsed (the tickets list then asks
    // for that ticket's commands instead of opening its detail).
    options.$grid.on('highlight unhighlight', function (e, key, rowData, checkBoxUsed) { self.refreshCommands({ checkBoxUsed: !!checkBoxUsed }); });
    options.$grid.on('unhighlightMultiSelect', function () { self.refreshCommands(); });
    // A right-click on a row selects it (unless it is selected already) and shows its commands as a menu.
    options.$grid.on('contextmenu', 'tr[data-key]', function (e) {
        e.preventDefault();
        var $tr = $(this);
        if (!$tr.hasClass('highlight')) options.$grid.alvaogrid('highlight', $tr.data('key'));
        var x = e.clientX, y = e.clientY;
        self.refreshCommands({ isContextMenu: true }).then(function (groups) {
            showContextMenu(groups || [], x, y);
        });
    });
}

// The selected rows with their values: [{ key, rowData }].
MimerexCommandHandler.prototype.selectedRows = function () {
    var grid = this.options.$grid.data('alvaogrid');
    return grid ? grid.selectedRows() : [];
};

MimerexCommandHandler.prototype.refreshCommands = function (context) {
    var self = this;
    // A change of the selection asks twice (the row left, the row selected): only the last question's
    // answer is shown, whichever answer comes back first.
    var asked = this.asked = (this.asked || 0) + 1;
    var command = this.options.getCommandType(this.selectedRows(), $.extend({ detailVisible: false, checkBoxUsed: false, isContextMenu: false }, context || {}));
    if (!command) return $.Deferred().resolve([]).promise();
    var data = { type: command.type, param1: command.param1, param2: command.param2, param3: command.param3 };
    $.each(this.options.additionalContextMenuParams || {}, function (name, value) {
        data['additionalParameters[' + name + ']'] = typeof value === 'function' ? value() : value;
    });
    return postCommands(data).then(function (groups) {
        if (asked !== self.asked) return groups;
        self.commands = groups;
        showSelectionCommands(groups, self.options.$grid);
        self.options.$grid.trigger('commands', [groups]);
        if (typeof self.options.onCommandsRefreshed === 'function') self.options.onCommandsRefreshed(groups);
        return groups;
    });
};

// Loads the commands of a page kind (CommandsForPage, by number) for the selection given (param1,
// param2: an id, -1 for several, 0 for none, or the selection as JSON), shows them in the bar of
// $grid (see above) and hands them to $grid (or the document) as its 'commands' event.
function getNewCommands(type, param1, param2, $grid) {
    return postCommands({ type: type, param1: param1, param2: param2 }).then(function (groups) {
        showSelectionCommands(groups, $grid);
        ($grid && $grid.length ? $grid : $(document)).trigger('commands', [groups]);
        return groups;
    });
}

// The same for a detail's tab (its selection sent as JSON); shown in the bar of the detail it belongs to.
function getNewCommandsForDetail(type, param1, param2, $grid) {
    return getNewCommands(type, param1, param2, $grid);
}

// A page that loads its whole command bar for its selection (Ticket/GetCommands: the bar of a page kind,
// the page's own commands and its selection's together) puts it in the page's bar in place of the bar
// it had, the selection's place too (its commands are in the bar loaded); $grid: the page's list.
function reloadNavBar(html, $grid) {
    $('.layout__commands').first().html(html);
}

// Posts a selection to ContextMenuJson (null parameters sent empty) and gives its groups.
function postCommands(data) {
    $.each(data, function (name, value) { if (value === null || value === undefined) data[name] = ''; });
    return $.post(AppBase + 'Commands/ContextMenuJson', data).then(function (result) {
        return (result && result.Commands) || [];
    });
}

// The place for the selection's commands: beside the detail's bar when $grid is in a detail, else
// in the page's bar.
function selectionCommandsBar($grid) {
    var $detailBar = $grid && $grid.length ? $grid.closest('.item-detail').find('.item-detail__commands').first() : $();
    if ($detailBar.length) {
        var $slot = $detailBar.next('.commands__selection');
        if (!$slot.length) $slot = $('<div class="commands commands__selection"></div>').insertAfter($detailBar);
        return $slot;
    }
    return $('.layout__commands .commands__selection').first();
}

function showSelectionCommands(groups, $grid) {
    var $bar = selectionCommandsBar($grid).empty();
    $.each(groups, function (i, group) {
        var $section = $('<div class="commands__section"></div>').appendTo($bar);
        $.each(group.commands || [], function (j, item) {
            if (item.separator) return;
            $section.append(barCommand(item));
        });
    });
}

function commandIcon(item) {
    return item.icon ? $('<div slot="start" class="command-img"></div>').addClass('icon-ic_fluent_' + item.icon).addClass(item.iconClass || '') : $();
}

// A command's click: its onClick and its address, as the attributes the bar's commands carry.
function commandAttributes($el, item) {
    if (item.cssClass) $el.addClass(item.cssClass);
    if (item.disabled) $el.attr('disabled', 'disabled');
    if (item.onClick) $el.attr('onclick', item.onClick);
    if (item.href) $el.attr('data-href', item.href);
    if (item.target) $el.attr('target', item.target);
    return $el;
}

// One command of the bar: a button, or a menu of its children.
function barCommand(item) {
    if (item.children && item.children.length) {
        var $menu = $('<fluent-menu></fluent-menu>');
        $('<fluent-menu-button slot="trigger" appearance="subtle" class="command__button"></fluent-menu-button>')
            .append(commandIcon(item)).append($('<div class="command-text"></div>').text(item.text || '')).appendTo($menu);
        return $menu.append(menuList(item.children, 'popover'));
    }
    return commandAttributes($('<fluent-button appearance="subtle" tabindex="0" class="command__button"></fluent-button>'), item)
        .append(commandIcon(item)).append($('<div class="command-text"></div>').text(item.text || ''));
}

function menuList(items, slot) {
    var $list = $('<fluent-menu-list></fluent-menu-list>');
    if (slot === 'popover') $list.attr('popover', ''); else $list.attr('slot', slot);
    $.each(items, function (i, item) {
        if (item.separator) { $list.append('<fluent-divider></fluent-divider>'); return; }
        var $item = commandAttributes($('<fluent-menu-item tabindex="0" role="menuitem"></fluent-menu-item>'), item)
            .append(commandIcon(item)).append(document.createTextNode(item.text || ''));
        if (item.children && item.children.length) $item.append(menuList(item.children, 'submenu'));
        $list.append($item);
    });
    return $list;
}

// The context menu (the markup of Views/Shared/Commands/_ContextMenu) at the mouse's place.
function showContextMenu(groups, x, y) {
    closeContextMenu();
    if (!groups.length) return;
    var $menu = $('<div class="context-menu"></div>');
    $.each(groups, function (i, group) {
        var $group = $('<div class="context-menu-group"></div>').appendTo($menu);
        $.each(group.commands || [], function (j, item) { $group.append(contextMenuEntry(item)); });
    });
    $menu.css({ left: x, top: y }).appendTo(document.body);
}

function contextMenuEntry(item) {
    if (item.separator) return $('<hr class="context-menu-separator">');
    var $text = $('<div class="context-menu-group-command"><div class="context-menu-group-command-text"></div></div>');
    $text.children().text(item.text || '');
    if (item.children && item.children.length) {
        $text.addClass('dont-close-context-menu-on-click').children().addClass('dont-close-context-menu-on-click');
        $text.append('<div class="dont-close-context-menu-on-click hover-toggle context-menu-arrow icon-ic_fluent_chevron_right_20_regular"></div>');
        var $ul = $('<ul></ul>');
        $.each(item.children, function (i, child) { $('<li></li>').append(contextMenuEntry(child)).appendTo($ul); });
        return $('<ul class="context-menu-submenu"></ul>').addClass(item.cssClass || '').append(
            $('<li class="dropdown-submenu shared-views-command"></li>')
                .append($('<a class="hover-toggle" href="#"></a>').append($text))
                .append($('<ul class="navigation-bar-submenu context-submenu dropdown-menu-submenu"></ul>').append($('<li></li>').append($ul))));
    }
    var $a = $('<a tabindex="1"></a>').append($text);
    if (item.cssClass) $a.addClass(item.cssClass);
    if (item.target) $a.attr('target', item.target);
    if (item.disabled) $a.addClass('disabled').attr('aria-disabled', 'true');
    else if (item.href) $a.attr('href', item.href);
    if (item.onClick) $a.attr('onclick', item.onClick);
    return $a;
}

function closeContextMenu() {
    $('body > .context-menu').remove();
}

// A ticket's "Get notifications" or "Cancel notifications" (url: its Ticket/GetNotifications or
// Ticket/CancelNotifications address): the person subscribed or not, the page refreshed.
function NotificationsStuff(url) {
    return $.post(url).then(function () {
        refreshTicketsPage();
    });
}

// A custom command (url: its CustomCommands/CustomCommand address), run by the action; asJson: its answer
// asked as JSON, which gives the address to go to (NavigateToUrl), or the result to show in the modal
// (modalContent, closed by its OK with the page refreshed), or nothing to show; otherwise the command's
// page is opened. The bar's button (Shared/Commands/_NormalGroup) gives two more, false and its click: it
// carries the same address as its data-href, which its click, stopped here, would open after the run.
function CustomCommandControl(url, asJson, option, e) {
    if (e && e.preventDefault) e.preventDefault();
    if (!asJson) {
        window.location.href = url;
        return;
    }
    return $.ajax({ url: url, type: 'POST', dataType: 'json', headers: { Accept: 'application/json' } }).then(function (answer) {
        if (answer.NavigateToUrl) window.location.href = answer.NavigateToUrl;
        else if (answer.modalContent) createModalDialog(answer.modalContent, function () { refreshTicketsPage(); });
        else refreshTicketsPage();
    });
}

// The submenus of the context menu and the bar (.shared-views-command, .view-options-normal-submenu)
// that a page readies with $(...).dropdownsubmenu(): they open through the handlers below (and the
// bar's fluent-menu), for menus made later too, so there is nothing left to ready.
$.fn.dropdownsubmenu = function () {
    return this;
};

// The context menu: a submenu opens on its entry's click; any other click (or Escape) closes the menu.
$(document).on('click', '.context-menu a.hover-toggle', function (e) {
    e.preventDefault();
    $(this).closest('.dropdown-submenu').toggleClass('open');
});
$(document).on('click', function (e) {
    if (!$(e.target).closest('.dont-close-context-menu-on-click').length) closeContextMenu();
});
$(document).on('keydown', function (e) {
    if (e.key === 'Escape') closeContextMenu();
});

// The bar's commands with an address (data-href; a fluent-anchor-button follows its own href) open it
// unless their onclick stopped the click (a popup, the drawer, "return false"); a target of _blank
// opens a new window. A menu's item (a command's child) stops every click itself and tells that it
// was chosen, its click not stopped before, by its change event.
$(document).on('click', 'fluent-button[data-href]', openCommandHref);
$(document).on('change', 'fluent-menu-item[data-href]', openCommandHref);

function openCommandHref(e) {
    if (e.isDefaultPrevented() || $(this).is('[disabled]')) return;
    var url = $(this).attr('data-href');
    if (!url) return;
    if ($(this).attr('target') === '_blank') window.open(url, '_blank');
    else window.location.href = url;
}

// An option chooser of a bar (Views/Shared/Commands/_ChooserGroup): the option clicked becomes the chosen one,
// its text shown beside the chooser's (the option's own script does the rest).
$(document).on('click', '.command-chooser .command-chooser__option', function () {
    var $option = $(this), $chooser = $option.closest('.command-chooser');
    $chooser.find('.command-chooser__option').not($option).removeAttr('checked');
    $option.attr('checked', 'checked');
    $chooser.find('.command-chooser__chosen').text($option.data('chosen-text'));
});
