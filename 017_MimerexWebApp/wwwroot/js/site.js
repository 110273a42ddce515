// The site's base script. AppBase (the site's root address) is set by the layout.

// Builds an address from a base and an object of query values; values already in the base stay. The
// page's own address (a page showing itself anew, e.g. a custom item's values with another value
// selected) also keeps the values of the page's query that neither params nor the base name (the record's id).
function CreateUrl(url, params) {
    params = params || {};
    if (typeof url === 'string' && url.split('?')[0].replace(/\/$/, '') === window.location.pathname.replace(/\/$/, '')) {
        var current = new URLSearchParams(window.location.search);
        $.each(params, function (name) { current.delete(name); });
        new URLSearchParams(url.split('?')[1] || '').forEach(function (value, name) { current.delete(name); });
        params = $.extend(Object.fromEntries(current), params);
    }
    var query = new URLSearchParams(params).toString();
    if (!query) {
        return url;
    }
    return url + (url.indexOf("?") < 0 ? "?" : "&") + query;
}

// Whether this window is a popup (opened by openPopup: its address has Popup=True).
var isPopup = new URLSearchParams(window.location.search).get('Popup') === 'True';

// The layout's values the views read (the device, the insider preview, the tree's icons).
var LAYOUT_GLOBAL = window.LAYOUT_GLOBAL || {
    device: { mobileDeviceOrOA: false },
    insiderPreview: false,
    icons: { treeCollapse: 'chevron_down_20_regular', treeExpand: 'chevron_right_20_regular' }
};

// Readies the content of container (a selector or element) after it was loaded: its forms' validation.
function initComponents(container, focus) {
    var $c = $(container || document);
    if ($.validator && $.validator.unobtrusive) {
        $c.find('form').each(function () {
            $(this).removeData('validator').removeData('unobtrusiveValidation');
            $.validator.unobtrusive.parse(this);
        });
    }
    if (focus !== false) $c.find(':input:visible').first().trigger('focus');
}

// A name made safe to put in a jQuery selector.
function escapeJQuerySelector(name) {
    return $.escapeSelector(String(name));
}

// Opens a command's url in a new window as a popup (the command's url ends in "?" or "&": the action
// reads Popup, which the forms compare with "True", and, once saved, answers with PopupEmpty, which
// tells this window).
function openPopup(event, url) {
    if (event && event.preventDefault) event.preventDefault();
    return window.open(url + 'Popup=True', '_blank');
}

// A form posting to url, its values added by addParameterToForm (an array's items comma-separated),
// posted into a new window as a popup by openPopupWithPost (url gets Popup=True, as openPopup's).
function getFormTemplate(url) {
    return $('<form method="post"></form>').attr('action', url);
}

function addParameterToForm(form, name, value) {
    return $(form).append($('<input type="hidden">').attr('name', name).val(String(value)));
}

function openPopupWithPost(form) {
    var $form = $(form);
    var name = 'window_' + new Date().getTime();
    $form.attr('action', $form.attr('action') + ($form.attr('action').indexOf('?') < 0 ? '?' : '&') + 'Popup=True');
    window.open('about:blank', name);
    $form.attr('target', name).appendTo(document.body).trigger('submit').remove();
    return false;
}

// The approval's cancel command (a popup like the others, without the click's event).
function cancelApproval(url) {
    return openPopup(null, url);
}

// Opens a command's url beside the page: its content in a modal.
function openDrawer(event, url) {
    if (event && event.preventDefault) event.preventDefault();
    return ShowModalWindow(url);
}

// Shows the service's whole description or its first lines (the detail's description block).
function serviceDescriptionToggle() {
    $('#ServiceDescription > .in').toggle();
    $('#ServiceDescExpanded').toggleClass('collapse');
}

// A form's section (the new-request form's sections and its other columns, a request form's folders) opens and
// closes by its name; its arrow points up while it is open.
$(document).on('click', '.form-section-name', function () {
    var open = $(this).nextAll('.form-section-area, .admin-form-section-area').first().toggle().is(':visible');
    $(this).find('.admin-form-section-arrow').toggleClass('icon-ic_fluent_chevron_double_up_20_regular', open).toggleClass('icon-ic_fluent_chevron_double_down_20_regular', !open);
});

// Whether this window was opened by a page of the site that is still open.
function openerExists() {
    try {
        return !!(window.opener && !window.opener.closed && window.opener.$);
    } catch (e) {
        return false;
    }
}

// Shows that the page (element) or the window options.win is loading, and sends that window to options.url
// (without a window, the page is already on its way: only the element shows it).
function loadingShimmer($element, options) {
    options = options || {};
    if ($element) $($element).attr('aria-busy', 'true').addClass('loading-shimmer');
    if (options.win && options.url) options.win.location.href = options.url;
}

// Shows that the page waits for a post it started (show) or no longer waits.
function displayLoader(show) {
    $('main.layout__surface').toggleClass('loading-shimmer', !!show).attr('aria-busy', show ? 'true' : null);
}

// Shows or hides the description of a form field (its help button's field).
function ShowOrHideColumnDesription(button) {
    $(button).closest('.form-group').find('.column-description').toggle();
}

// Fluent UI's web components (the fluent-* elements of the views): the package's browser bundle is an ES
// module, so it is imported, not listed as a classic script; importing it defines every component.
import(AppBase + 'lib/fluentui-web-components.min.js');

// Removes a file uploaded to the temporary store from the form (its link's data-rmhref removes it there).
function removeTemp(link) {
    var $link = $(link);
    return $.post($link.attr('data-rmhref')).then(function () {
        $link.closest('span').remove();
    });
}

// Puts text (a link a command gives) on the clipboard.
function copyTextToClipboard(text) {
    return navigator.clipboard.writeText(text);
}

// The form commands of a command bar (CommandService's ClickPrimaryButton, ClickApproveButton,
// ClickRejectButton: OK, Save, Send, Approve, Reject, ...): each clicks the page form's own button, so
// the form posts as that button posts it (its name and value with it). The form: the one in the
// command's detail (.item-detail), else in the page's content.
function mimerexClickFormButton(element, selectors) {
    var $scope = $(element).closest('.item-detail');
    if (!$scope.length) $scope = $('main.layout__surface');
    var $forms = $scope.find('form');
    for (var i = 0; i < selectors.length; i++) {
        var button = $forms.find(selectors[i])[0];
        if (button) {
            button.click();
            return;
        }
    }
}

function mimerexClickPrimary(element) {
    mimerexClickFormButton(element, ['[type=submit].btn-primary', '[type=submit][appearance=primary]', '[type=submit]']);
}

function mimerexClickApprove(element) {
    mimerexClickFormButton(element, ['[type=submit][name=approve]']);
}

function mimerexClickReject(element) {
    mimerexClickFormButton(element, ['[type=submit][name=reject]']);
}

// The layout's search box: while typing, it offers the quick search (Search/QuickSearch) of the text in
// what the page searches; Enter goes there too (the form's own submit to Search/QuickSearch). Under it,
// the rows that the action of the page's kind suggests (the form's data-suggest-url, which the layout
// takes as SearchModel chooses the kind: RequesterSearch/SuggestSearchItems for tickets,
// Search/SuggestObjectsSearchItems for objects).
$(document).on('input', '.layout__search input[type=search]', function () {
    var $form = $(this).closest('form');
    var text = $.trim($(this).val());
    var $quick = $form.find('.layout__search-quick');
    if (!text) {
        $quick.prop('hidden', true);
        return;
    }
    var type = $form.find('[name=searchedType]').val();
    $quick.find('a').attr('href', CreateUrl($form.data('quick-url'), { searchedText: text, searchedType: type }))
        .text(text + ' – ' + $(this).attr('placeholder'));
    $quick.prop('hidden', false);
    clearTimeout(searchSuggestTimer);
    searchSuggestTimer = setTimeout(function () { suggestSearchItems($form, text); }, 300);
});

// The suggested rows of text (the answer to a box that still holds text): a group's row (its name and
// count; its Command, selectTab(...), shows that group's rows), the results (each a link opening its
// record; the services give most of them no row type), a group's "more results" row (its Command) and,
// when nothing was found, the empty row. The first row of the tickets' action (the tabs' counts) and a
// query's blank row show nothing.
var searchSuggestTimer = null;
function suggestSearchItems($form, text) {
    var url = $form.data('suggest-url');
    if (!url) return;
    $.getJSON(url, { Type: 'suggestion', Query: text }).then(function (rows) {
        if ($.trim($form.find('input[type=search]').val()) !== text) return;
        var $list = $form.find('.layout__search-suggest').empty();
        var tab = null, found = false;
        $.each(rows || [], function (i, row) {
            var $li = $('<li style="padding:4px 0"></li>');
            if (row.RowType === 2) {
                var m = /selectTab\('(\w+)'\)/.exec(row.Command || '');
                tab = m ? m[1] : null;
                $li.css('font-weight', 'bold').text(row.Name + (row.Count ? ' (' + row.Count + ')' : ''));
            } else if (row.RowType === 4 || !row.RowType) {
                found = true;
                $li.append($('<a></a>').attr('href', row.Url).attr('target', row.IsExternal ? '_blank' : null).text(row.Name));
            } else if (row.RowType === 1) {
                $li.append($('<a href="#"></a>').text(row.Name));
            } else if (row.RowType === 3) {
                $li.addClass('layout__search-empty').text(Localization.NoResultsFound);
            } else {
                return;
            }
            if (row.Command) $li.attr('onclick', row.Command + '; return false;').css('cursor', 'pointer');
            $list.append($li.attr('data-tab', row.RowType === 3 ? null : tab));
        });
        $list.children('.layout__search-empty').prop('hidden', found);
    });
}

// A group's row or its "more results" row: the box's list shows that group's rows alone (tab: 'ticket',
// 'news', 'knowledges', 'sections', 'assets' or 'aibot', as the rows' actions name their groups).
function selectTab(tab) {
    $('.layout__search-suggest').children().each(function () {
        $(this).prop('hidden', $(this).attr('data-tab') !== tab);
    });
}

// A click outside the search box closes its list.
$(document).on('click', function (e) {
    if (!$(e.target).closest('.layout__search').length) $('.layout__search-quick').prop('hidden', true);
});

// The anti-forgery token of the page (the layout's), which the posts of the site's own script send.
function antiForgeryToken() {
    return $('input[name=__RequestVerificationToken]').first().val();
}

// A number written in the person's language (locale: its two letters, e.g. "cs": "1 234,50") as a
// number, and a number written so, with two decimals (the equipment order form's prices and sum).
function numberSeparators(locale) {
    var parts = new Intl.NumberFormat(locale).formatToParts(11111.1);
    var find = function (type) { return (parts.filter(function (p) { return p.type === type; })[0] || {}).value; };
    return { group: find('group') || ',', decimal: find('decimal') || '.' };
}

function getUniversalFloatValue(text, locale) {
    var separators = numberSeparators(locale);
    return parseFloat(String(text).replace(/\s/g, '').split(separators.group).join('').replace(separators.decimal, '.'));
}

function getLocalizedFloatValue(number, locale) {
    return new Intl.NumberFormat(locale, { minimumFractionDigits: 2, maximumFractionDigits: 2 }).format(number);
}
