// The detail pane of a grid page: $('.layout_body_detail').detail(null|'show', options) loads
// options.detailUrl (the highlighted row's detail) into the pane and shows it; 'reload' loads it again;
// 'close' empties it (and hides it when asked). options: detailUrl, newPageUrl (the row's own page),
// gridSettings, checkBoxUsed, dontOpenDetail.
(function ($) {
    var methods = {
        show: function ($el, options) {
            options = options || {};
            $el.data('detailOptions', options);
            if (options.dontOpenDetail || !options.detailUrl) return;
            return $.ajax({ url: options.detailUrl, type: 'GET', cache: false }).then(function (html) {
                if ($el.data('detailOptions') !== options) return;
                $el.html(html).data('newPageUrl', options.newPageUrl).prop('hidden', false).show();
                initComponents($el, false);
                $el.trigger('detailLoaded', [options]);
            });
        },
        reload: function ($el) {
            var options = $el.data('detailOptions');
            if (options) return methods.show($el, options);
        },
        close: function ($el, hide) {
            $el.removeData('detailOptions').empty();
            if (hide) $el.hide();
        }
    };

    $.fn.detail = function (method, options) {
        var result;
        this.each(function () {
            var m = methods[method || 'show'];
            if (m) result = m($(this), options);
        });
        return result === undefined ? this : result;
    };
})(jQuery);

// A click on a detail's tab, or on a communication mode's item, loads that tab into the same detail (the
// page's or the pane's): its header (which marks the tab), commands and content come again from the
// addresses _Detail loaded them from, with tab=<tab-name> and the item's mode as tabMode (a mode item
// without data-tabMode is the plain communication, the actions' default). Other items of a tab's menu
// (Expand all, ...) run their own handler only.
$(document).on('click', '.item-detail .item-detail__detail__tabs_wrapper', function (e) {
    var $tab = $(e.target).closest('fluent-menu-item, .item-detail__detail__tabs__tab_href');
    if (!$tab.is('.item-detail__detail__tabs__tab_href')) return;
    var mode = $tab.attr('data-tabmode');
    $(this).closest('.item-detail').attr('data-tab', $tab.attr('tab-name')).find('[data-load-url]').each(function () {
        var url = new URL($(this).data('load-url'), window.location.href);
        url.searchParams.set('tab', $tab.attr('tab-name'));
        if (mode) url.searchParams.set('tabMode', mode); else url.searchParams.delete('tabMode');
        $(this).data('load-url', url.pathname + url.search).load(url.pathname + url.search);
    });
});
