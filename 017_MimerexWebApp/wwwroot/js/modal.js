// The modal windows the views open: ShowModalWindow loads an address's partial into a modal
// (<fluent-dialog> holding .modal-dialog__content), posts the form inside it and, when the answer is
// not the form again, closes the modal and calls back with the answer (or with the values the page
// gave ShowModalWindow for its call back); ShowModalWindowPost does the same with the values posted
// (an action that tells its form from its post by the values it gets); ShowModalDialog asks a
// question with buttons (DialogButtonFactory) and calls back with the button's kind (DialogButtons).
// Closing a modal removes it and raises mimerexModalClose on its <fluent-dialog>.

var DialogButtons = { Confirm: 'confirm', ConfirmNonDefault: 'confirmNonDefault', Cancel: 'cancel', Destructive: 'destructive', CancelDestructive: 'cancelDestructive' };

var DialogButtonFactory = (function () {
    function text(key, fallback) { return (window.Localization && window.Localization[key]) || fallback; }
    function button(type, appearance, key, fallback) {
        return function (options) {
            return $.extend({ type: type, appearance: appearance, text: text(key, fallback) }, options || {});
        };
    }
    return {
        Confirm: button(DialogButtons.Confirm, 'primary', 'Ok', 'OK'),
        ConfirmNonDefault: button(DialogButtons.ConfirmNonDefault, '', 'Ok', 'OK'),
        Cancel: button(DialogButtons.Cancel, '', 'Cancel', 'Cancel'),
        Destructive: button(DialogButtons.Destructive, 'primary', 'Remove2', 'Remove'),
        CancelDestructive: button(DialogButtons.CancelDestructive, '', 'Cancel', 'Cancel')
    };
})();

// Makes the modal element and shows it; its hide() closes it.
function createModalDialog(html, callback, params) {
    var $dialog = $('<fluent-dialog class="modal-dialog" role="dialog" aria-modal="true"><div class="modal-dialog__content"></div></fluent-dialog>');
    var dialog = $dialog[0];
    dialog.modalCallback = callback;
    dialog.modalParams = params;
    dialog.hide = function () {
        $dialog.trigger('mimerexModalClose');
        $dialog.remove();
    };
    $dialog.appendTo(document.body);
    setModalContent($dialog, html);
    customElements.whenDefined('fluent-dialog').then(function () { if (dialog.isConnected) dialog.show(); });
    return $dialog;
}

function setModalContent($dialog, html) {
    var $content = $dialog.find('.modal-dialog__content').first();
    $content.html(html);
    initComponents($content, false);
}

// Loads url (with data as its query) into a modal; callback(answer) after its form was posted, or
// callback(params) when the page gives params.
function ShowModalWindow(url, data, callback, params) {
    return $.ajax({ url: url, type: 'GET', data: data || {}, cache: false }).then(function (html) {
        return createModalDialog(html, callback, params);
    });
}

// The same, url's form got by posting data.
function ShowModalWindowPost(url, data, callback, params) {
    return $.ajax({ url: url, type: 'POST', data: data || {} }).then(function (html) {
        return createModalDialog(html, callback, params);
    });
}

// A modal of url's content (no call back).
function ShowModalDialogUrl(url) {
    return ShowModalWindow(url);
}

// Closes the modal that holds element (an element or a selector; the last one it finds); a value
// given is handed to the modal's call back.
function closeModalDialog(element, value) {
    var $dialog = $(element).last().closest('fluent-dialog');
    if (!$dialog.length) return;
    var callback = $dialog[0].modalCallback;
    $dialog[0].hide();
    if (value !== undefined && typeof callback === 'function') callback(value);
}

// Posts the form (a selector or element) inside a modal through the modal.
function submitModalForm(form) {
    $(form).first().trigger('submit');
}

// A question in a modal: buttons from DialogButtonFactory; callback(buttonType, params).
function ShowModalDialog(buttons, message, title, callback, params) {
    var $dialog = createModalDialog('', null);
    var $content = $dialog.find('.modal-dialog__content');
    if (title) $('<h2 class="modal-dialog__title"></h2>').text(title).appendTo($content);
    $('<div class="modal-dialog__message"></div>').html(message || '').appendTo($content);
    $.each(buttons || [], function (i, b) {
        $('<fluent-button slot="action"></fluent-button>').attr('appearance', b.appearance || null).text(b.text)
            .on('click', function () {
                $dialog[0].hide();
                if (typeof callback === 'function') callback(b.type, params);
            })
            .appendTo($content);
    });
    return $dialog;
}

// A modal showing only a waiting text (while the page posts a form and goes on).
function ShowModalLoader(text) {
    return createModalDialog($('<div class="modal-dialog__loader"></div>').text(text || ''), null);
}

// Marks the open modal's actions as waiting for the post they started.
function showModalFooterLoader() {
    var $dialog = $('fluent-dialog.modal-dialog').last();
    $dialog.find('[slot="action"]').attr('disabled', 'disabled');
    $dialog.attr('aria-busy', 'true');
}

// A form inside a modal posts by ajax: an HTML answer is the form again (its errors) and replaces the
// modal's content; any other answer closes the modal and goes to its call back.
$(document).on('submit', 'fluent-dialog.modal-dialog form', function (e) {
    e.preventDefault();
    var $form = $(this);
    var $dialog = $form.closest('fluent-dialog');
    if ($.fn.valid && $form.data('validator') && !$form.valid()) return;
    $.ajax({ url: $form.attr('action') || window.location.href, type: ($form.attr('method') || 'POST').toUpperCase(), data: $form.serialize() })
        .done(function (answer, status, xhr) {
            var type = xhr.getResponseHeader('Content-Type') || '';
            if (type.indexOf('text/html') === 0 && $.trim(answer)) {
                setModalContent($dialog, answer);
                return;
            }
            var callback = $dialog[0].modalCallback, params = $dialog[0].modalParams;
            $dialog[0].hide();
            if (typeof callback === 'function') callback(params !== undefined ? params : answer);
        });
});
