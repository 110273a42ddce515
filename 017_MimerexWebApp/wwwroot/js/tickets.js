// The handlers of a ticket's commands wherever they are shown (the tickets list and its rows, the
// ticket's detail and page, the search): each posts to the Ticket or Tickets action the command names
// and then shows the result, the list refreshed or the page loaded again. Also the act page's theme.

// The list of the page (gridSettings of the tickets list, the diary, the search) loaded again, or,
// on a page with no list (a ticket's own page), the page.
function refreshTicketsPage() {
    if (typeof gridSettings !== 'undefined' && gridSettings && gridSettings.$grid && gridSettings.$grid.length) {
        gridSettings.$grid.alvaogrid('refresh');
        if ($('.layout_body_detail').is(':visible')) {
            $('.layout_body_detail').detail('reload');
        }
    } else {
        window.location.reload();
    }
}

// The detail that the tickets list and the search open beside a selected ticket (key): the ticket's
// detail (Ticket/Index, as a partial) on the tab, and the communication's mode, that the page keeps.
function getTicketDetailOptions(key, tab, tabMode) {
    var params = { id: key, tab: tab === 'CommunicationDiary' ? 'communication' : tab };
    if (tab === 'CommunicationDiary' || tabMode) {
        params.tabMode = tab === 'CommunicationDiary' ? tab : tabMode;
    }
    return {
        detailUrl: CreateUrl(AppBase + 'Ticket/Index', params),
        newPageUrl: CreateUrl(AppBase + 'Ticket/Index', { id: key })
    };
}

// A ticket's "Mark as read" (url: its Ticket/ReadAllEvents address).
function markAsRead(url) {
    return $.post(url).then(function () {
        refreshTicketsPage();
    });
}

// A ticket's "Mark as not read" (url: its Ticket/MarkTicketAsUnread address).
function markAsUnread(url) {
    return $.post(url).then(function () {
        refreshTicketsPage();
    });
}

// The selected tickets marked read or not read (url: Tickets/MarkAsRead or Tickets/MarkAsUnread).
function MarkAsReadUnreadMultiselect(url, ticketIds) {
    return $.post(url, { selectedTickets: ticketIds.join(',') }).then(function () {
        refreshTicketsPage();
    });
}

// A ticket's "Move objects" (ticketId, in a new window or not: target): the ticket's objects moved,
// Objects/MovePost's form for the ticket in the modal (to the requester's place unless another is chosen).
function MoveObjects(ticketId, target) {
    return $.post(AppBase + 'Objects/MovePost', { ticketId: ticketId }).then(function (html) {
        createModalDialog(html, function () {
            refreshTicketsPage();
        });
    });
}

// The selected tickets' command (path: the Tickets action and its query, e.g. 'Tickets/Assign' or
// 'Tickets/Act?type=8'; ids: "12,15"): that action's form for the tickets, opened as the page a single
// ticket's command opens; once saved, the action goes back to the tickets list.
function multiSelectPost(path, ids) {
    var $form = getFormTemplate(AppBase + path);
    addParameterToForm($form, 'selectedTickets', ids);
    addParameterToForm($form, 'Mode', 'tickets');
    $form.appendTo(document.body)[0].submit();
}

// Take this: a ticket's (url: its Ticket/TakeThis address with the person, posted with the token) or the
// selected tickets' (url: Tickets/TakeThisMultiselect, ticketIds; one ticket goes on to Ticket/TakeThis with
// the same post). The action answers its question (a warning with the form that takes them, in the modal),
// where to go on (URL, posted again with the token), or that the ticket is taken.
function TakeThisControl(url, ticketIds) {
    var ask = ticketIds ? $.post(url, { selectedTickets: ticketIds.join(','), __RequestVerificationToken: antiForgeryToken() }) : $.post(url, { __RequestVerificationToken: antiForgeryToken() });
    return ask.then(function (answer) {
        var html = answer && (answer.htmlData || answer.modalHtml);
        if (html) {
            createModalDialog(html, function (result) {
                if (result && result.type === 'exception') {
                    ShowModalDialog([DialogButtonFactory.Confirm()], result.message, Localization.Warning);
                }
                refreshTicketsPage();
            });
        } else if (answer && answer.reload && answer.URL) {
            var $form = getFormTemplate(answer.URL);
            addParameterToForm($form, '__RequestVerificationToken', antiForgeryToken());
            $form.appendTo(document.body)[0].submit();
        } else {
            refreshTicketsPage();
        }
    });
}

// The tickets removed (url: Tickets/Remove, remove true; after the question) or restored (url:
// Tickets/RestoreRemoved, remove false).
function RemoveTicket(url, ticketIds, remove) {
    function post() {
        return $.post(url, { selectedTickets: ticketIds.join(',') }).then(function () {
            refreshTicketsPage();
        });
    }
    if (!remove) return post();
    ShowModalDialog([
        DialogButtonFactory.Destructive(),
        DialogButtonFactory.CancelDestructive()
    ], Localization.DoYouReallyWantToRemoveAllSelectedItems, Localization.Warning, function (result) {
        if (result === DialogButtons.Destructive) post();
    });
}

// The grid (the end of its id) whose selected tickets the Tag command tags, given by the pages with more
// than one list (the search, an object's related tickets) when their selection's commands are shown; the
// tickets list's own grid otherwise.
var ticketTagGridId = null;
function tagSelectionForMultiselect(gridId) {
    ticketTagGridId = gridId;
}

// The Tag command's choice (tagId; 0 takes the tag away) for the ticket ticketId, or for the selected
// tickets when it is null: Tickets/SetTag.
function setTicketTag(element, tagId, ticketId) {
    var ids = [ticketId];
    if (ticketId === null || ticketId === undefined) {
        var $grid = ticketTagGridId ? $('[id="' + ticketTagGridId + '"], [id$="_' + ticketTagGridId + '"]').filter(function () { return !!$(this).data('alvaogrid'); }).first() : $();
        if (!$grid.length && typeof gridSettings !== 'undefined') $grid = gridSettings.$grid;
        ids = $.map($grid.data('alvaogrid') ? $grid.data('alvaogrid').selectedRows() : [], function (r) { return r.rowData.iHdTicketId || r.key; });
    }
    return $.post(AppBase + 'Tickets/SetTag', { selectedTickets: ids.join(','), ticketTagTypeId: tagId || '' }).then(function () {
        refreshTicketsPage();
    });
}

// The tickets list's note after a command for several tickets (message: the name the Tickets action
// gave it): some tickets kept their state, or some notes weren't saved.
function showWarningAfterTicketsAction(message) {
    var text = message === 'showTicketStateCannotBeChangedMessage' ? Localization.TicketHasNotFilledRequiredFieldsForSelectedState : Localization.SomethingIsNotRight;
    ShowModalDialog([DialogButtonFactory.Confirm()], text, Localization.Warning);
}

// Merges the tickets (their ids, "12,15") into one: Tickets/Merge's form in the modal.
function mergeTickets(ticketIds) {
    ShowModalWindow(CreateUrl(AppBase + 'Tickets/Merge', { selectedTickets: ticketIds }), null, function () {
        refreshTicketsPage();
    });
}

// A diary entry's "Remove act": Act/Delete after the question (when ask is set), then the page's
// deleteSucceededCallback(actId) takes the entry away.
function deleteAct(actId, callback, ask) {
    function remove() {
        return $.post(AppBase + 'Act/Delete', { id: actId }).then(function () {
            if (typeof callback === 'function') callback(actId);
        });
    }
    if (!ask) return remove();
    ShowModalDialog([
        DialogButtonFactory.Destructive(),
        DialogButtonFactory.CancelDestructive()
    ], Localization.DoYouReallyWantToRemoveAllSelectedItems, Localization.RemoveAct, function (result) {
        if (result === DialogButtons.Destructive) remove();
    });
}

// A state change of a ticket whose approval runs: the state stays until the approval ends.
function ApprovalChangeStateControl() {
    ShowModalDialog([DialogButtonFactory.Confirm()], Localization.ApprovalIsInProgressInThisState, Localization['Warning']);
}

// A ticket's move to a state from its bar or its workflow tab (url: its Ticket/ChangeTicketStateWarning
// address, whose dontShowWarningStatus tells the action whether to ask first, as showWarning tells the
// bar's command). Posted with the page's token: the action moves the ticket (its answer 1) or answers its
// question (_TicketChangeState, in Html), shown in the modal: its OK moves the ticket, its Cancel leaves
// it. Then the ticket is shown again.
function ChangeStateControl(url, showWarning) {
    return $.post(url, { __RequestVerificationToken: antiForgeryToken() }).then(function (answer) {
        if (answer && answer.Html) {
            createModalDialog(answer.Html, function () {
                refreshTicketsPage();
            });
        } else {
            refreshTicketsPage();
        }
    });
}

// The search's tickets shown as tiles (.tile-list-item, each holding its ticket's values in data('ticket')):
// 'selectTile' selects the tile of the ticket key as a click on it does, telling the list's grid (the
// element's, which opens the ticket's detail).
$.fn.ticketstiles = function (key, method) {
    if (method !== 'selectTile') return this;
    var $tile = $('.tile-list-item').filter(function () {
        var ticket = $(this).data('ticket');
        return ticket && String(ticket.iHdTicketId) === String(key);
    }).first();
    $('.tile-list-item.highlight').removeClass('highlight');
    $tile.addClass('highlight');
    this.closest('.alvaogrid').trigger('highlight', [key, $tile.data('ticket'), false, false]);
    return this;
};

// The tickets list as tiles ('True') or as a table ('False'), kept for the person.
function toggleTicketsDisplayMode(tiles) {
    $.post(AppBase + 'Tickets/UpdatePageMode', { mode: tiles === 'True' ? 'Tile' : 'Table' }).then(function () {
        window.location.href = CreateUrl(AppBase + 'Tickets', { avoidDashboard: true });
    });
}

// The tickets as the dashboard, kept for the person.
function switchToTicketsDashboard() {
    $.post(AppBase + 'Tickets/UpdatePageMode', { mode: 'Dash' }).then(function () {
        window.location.href = AppBase + 'Tickets/Dashboard';
    });
}

// The act page's text (Views/Act/Index, as its ActContent display template wrote it), loaded into a
// frame of its own sized to it, so that a mail's HTML with its own styles and the page keep apart
// (links open in a new window; no script of the mail runs). translated ('true'/'false'): whether the
// text is the automatic translation; the page holds the text it shows, translated or not.
function loadActContent(translated) {
    $('.act-detail-body .act-content').each(function () {
        var $content = $(this);
        var style = window.getComputedStyle(this);
        var $frame = $('<iframe class="act-content__frame" sandbox="allow-same-origin allow-popups allow-popups-to-escape-sandbox"></iframe>')
            .attr('title', $('.act-detail-act-name-text').text().trim())
            .css({ width: '100%', border: 0, display: 'block' });
        $frame.on('load', function () {
            var doc = this.contentDocument;
            $(doc.body).css({ margin: 0, fontFamily: style.fontFamily, fontSize: style.fontSize, color: style.color });
            this.style.height = '0';
            this.style.height = doc.documentElement.scrollHeight + 'px';
        });
        $frame.attr('srcdoc', '<!DOCTYPE html><base target="_blank">' + $content.html());
        $content.empty().append($frame);
    });
}

// The act page's text on a light background, or back (the button of Views/Act/Index).
function changeActTheme(button) {
    var $body = $('.act-detail-body');
    var light = !$body.hasClass('act-detail-body--light');
    $body.toggleClass('act-detail-body--light', light).css({ background: light ? '#fff' : '', color: light ? '#242424' : '' });
    $body.find('.act-content__frame').each(function () {
        if (this.contentDocument) $(this.contentDocument.body).css('color', window.getComputedStyle($body[0]).color);
    });
    $(button).toggleClass('selected', light);
}

// A diary entry's text on a light background, or back (the button of its header, _DiaryDetailHeader).
function changeDiaryActTheme(button) {
    var $act = $(button).closest('.ticket-act-detail');
    var light = !$act.hasClass('act-detail-body--light');
    $act.toggleClass('act-detail-body--light', light).find('.act-content').css({ background: light ? '#fff' : '', color: light ? '#242424' : '' });
    $(button).toggleClass('selected', light);
}

// The ticket's purchase order (Views/SD/Ticket/PurchaseOrder): categories and products are objects under the
// vendor (a product under its category), so "New category" and "New product" open the objects tree at the
// vendor (or the chosen category) in a new window to make it there. A vendor chosen shows the categories and
// products, suggested from under that vendor (their suggestion actions' parentId).
function PurchaseOrderHelper() {
    $(document).on('change', '[name=VendorId]', function () {
        var vendorId = $(this).val();
        $('#VendorSelectedSection').toggleClass('hidden', !vendorId || vendorId === '0');
        $('[name=CategoryId], [name=ProductId]').each(function () {
            var plugin = $(this).data('plugin_suggestion');
            if (plugin) plugin.o.url = plugin.o.url.replace(/parentId=[^&]*/, 'parentId=' + vendorId);
        });
    });
}

PurchaseOrderHelper.prototype.newEntityRedirectFunction = function (category) {
    var parentId = (!category && $('[name=CategoryId]').val()) || $('[name=VendorId]').val();
    window.open(CreateUrl(AppBase + 'Objects/SearchTree', { selectedNodeId: parentId }), '_blank');
};

// The selected tickets' Move to service (Views/Tickets/MoveToServiceMulti): the solver and solver group are
// suggested from the service chosen (their suggestion actions' sectionId).
$(document).on('change', 'form[action$="/Tickets/MoveToService"] [name=liHdSectionId]', function () {
    var sectionId = $(this).val() || 0;
    $(this.form).find('[name=NewSolverId], [name=NewSolverGroupId]').each(function () {
        var plugin = $(this).data('plugin_suggestion');
        if (plugin) plugin.o.url = plugin.o.url.replace(/sectionId=[^&]*/, 'sectionId=' + sectionId);
    });
});

// A new act's form (Views/Act/_ActNewDetail, class act-action) and its bar's choosers (CommandGroupService's
// ActKindChooserGroup and MoveToStateChooserGroup): 'changeActKind' (kind) opens the form again for that kind
// (Act/New: a message with its recipients, or a note, call, ...), in the modal holding it (keeping the subject and
// text typed) or as the page; the selected tickets' form (Views/Tickets/Act, their ids in TicketIds) opens
// Tickets/Act again for them. 'changeState' (state, whether the state asks for more) keeps the state chosen in
// SelectedStateId, which Act/New moves the ticket to once the act is stored (0: no change).
$.fn.newact = function (command, value) {
    var $form = this.last();
    if (command === 'changeState') {
        $form.find('[name=SelectedStateId]').val(value);
    } else if (command === 'changeActKind' && $form.find('[name=TicketIds]').length) {
        multiSelectPost('Tickets/Act?type=' + value, $form.find('[name=TicketIds]').val());
    } else if (command === 'changeActKind') {
        var url = CreateUrl(AppBase + 'Act/New', {
            id: $form.find('[name=liActHdTicketId]').val(), kind: value, message: value === 1 ? 0 : -1,
            stateId: $form.find('[name=SelectedStateId]').val()
        });
        var $content = $form.closest('.modal-dialog__content');
        if (!$content.length) {
            window.location.href = url;
            return this;
        }
        var subject = $form.find('[name=Subject]').val(), text = $form.find('[name=Text]').val();
        $.ajax({ url: url, type: 'GET', cache: false }).done(function (html) {
            setModalContent($content.closest('fluent-dialog'), html);
            var $new = $content.find('form.act-action');
            if (subject) $new.find('[name=Subject]').val(subject);
            if (text && !$new.find('[name=Text]').val()) $new.find('[name=Text]').val(text);
        });
    }
    return this;
};

// A form's attachments (the TemporaryAttachments template): its Count posted as the number of files listed, which
// AttachmentsModel.Validate compares with the files of the upload's store.
document.addEventListener('submit', function (e) {
    $(e.target).find('.temporary-attachments').each(function () {
        $(this).find('input[name$=".Count"], input[name=Count]').first().val($(this).find('.documents > span').length);
    });
}, true);
