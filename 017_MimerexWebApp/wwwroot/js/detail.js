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
