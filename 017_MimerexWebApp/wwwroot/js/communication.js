// A ticket's communication log (Views/SD/Ticket/Detail/_Communication.cshtml, its entries written by
// Views/Ticket/_LogNormalItem and _LogNotificationItem): the marks of the entries' types, and the
// tickets list's row of a ticket whose events were read.

// Marks each entry's header (.ticket-act-detail) with its type and kind as classes, act-type-<type>
// (ActDetailModel.ActType: act, approvalitem, ticketchange, ...) from its data-act-type and
// act-kind-<id> (tActKind) from its data-act-kind; InitClick marks the entries of each page it binds.
$.fn.markacttype = function () {
    return this.each(function () {
        var $act = $(this);
        var type = $act.data('act-type');
        var kind = $act.data('act-kind');
        if (type) $act.addClass('act-type-' + String(type).toLowerCase());
        if (kind !== undefined && kind !== '') $act.addClass('act-kind-' + kind);
    });
};

// After Ticket/ReadAllEvents, before the caller sets the row's class: the ticket's row of the tickets
// list ($el, .iHdTicketId-<id>; none on the ticket's own page) is read (true) or still unread (false).
// A row whose state changes (its class grid-ticket-unread tells the state before) changes its grid's
// count of the view's unread tickets (the view's UnreadTicketsCountCached, which the grid holds from
// its data-view) by one.
function updateUnreadTicketCount($el, read) {
    $el.each(function () {
        var $row = $(this);
        if ($row.hasClass('grid-ticket-unread') !== read) return;
        var grid = $row.closest('.alvaogrid').data('alvaogrid');
        if (grid && grid.view && grid.view.UnreadTicketsCountCached != null) {
            grid.view.UnreadTicketsCountCached = Math.max(0, grid.view.UnreadTicketsCountCached + (read ? -1 : 1));
        }
    });
}
