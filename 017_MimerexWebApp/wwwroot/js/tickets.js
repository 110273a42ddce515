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
