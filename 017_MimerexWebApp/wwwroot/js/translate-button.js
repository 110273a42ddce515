// The Translate and Show original commands of a diary entry (_DiaryDetailHeader's menu, the
// communication log's "Try again"): the entry's subject is its link #actSubject<actId>, its text the
// .act-content of the entry (the ActContent display template, data-act-id). Translation is the AI
// module's: without it Ticket/TranslateMessage answers the text it was given, and that answer is shown.

// Translates the entry into the page's language: start(actId, true), then the subject and the text
// each through Ticket/TranslateMessage, and success(actId, [subject, text]) with the answers, or
// success(actId, [the error]) when a request fails. The entry's texts before are kept for
// showOriginalDiary.
function translateAct(actId, success, start) {
    var $subject = $('#actSubject' + actId);
    var $text = $('.act-content[data-act-id="' + actId + '"]').first();
    if ($subject.data('original') === undefined) $subject.data('original', $subject.text());
    if ($text.data('original') === undefined) $text.data('original', $text.html() || '');
    if (typeof start === 'function') start(actId, true);

    var toLanguage = document.documentElement.lang;
    function translate(message) {
        return $.ajax({
            url: AppBase + 'Ticket/TranslateMessage',
            type: 'POST',
            dataType: 'json',
            data: { message: message, toLanguage: toLanguage, isMessageTooLong: false }
        });
    }
    $.when(translate($.trim($subject.data('original'))), translate($text.data('original')))
        .done(function (subject, text) {
            if (typeof success === 'function') success(actId, [subject[0], text[0]]);
        })
        .fail(function (xhr, status, error) {
            if (typeof success === 'function') success(actId, [error || status]);
        });
}

// Shows the entry's original subject and text again (those translateAct kept), and offers Translate
// instead of Show original (the menu items #translCmd-<actId> and #showOriginalCmd-<actId>, hidden by
// the class hide).
function showOriginalDiary(actId) {
    var $subject = $('#actSubject' + actId);
    var $text = $('.act-content[data-act-id="' + actId + '"]').first();
    if ($subject.data('original') !== undefined) $subject.text($subject.data('original'));
    if ($text.data('original') !== undefined) $text.html($text.data('original'));
    $('#showOriginalCmd-' + actId).addClass('hide');
    $('#translCmd-' + actId).removeClass('hide');
}
