// The attachments' upload: the files picked through an upload link (Views/Shared/_AsyncLinkButton) are posted
// to its data-url (Document/Upload, the upload's temporary store), which answers a download and a remove
// address per file; each file is listed as the TemporaryAttachments template lists one, in the element whose
// data-parent-id is the link's id, and the function named in data-callback (a name, or an object's method:
// "tabDetailHelper.addFile") is called with the answer.
$(document).on('change', '.async-link-button + input[type=file]', function () {
    var input = this, $link = $(input).prev('.async-link-button');
    var files = Array.prototype.slice.call(input.files || []);
    if (!files.length) return;
    var data = new FormData();
    files.forEach(function (file) { data.append('files', file, file.name); });
    $.ajax({ url: $link.data('url'), type: 'POST', data: data, processData: false, contentType: false }).done(function (result) {
        input.value = '';
        if (result.error) { alert(result.message || result.error); return; }
        var urls = result.urls || [], $list = $('.documents[data-parent-id="' + $link.attr('id') + '"]');
        for (var i = 0; i + 1 < urls.length; i += 2) {
            $list.append($('<span>').append(
                $('<a tabindex="1" class="download" download>').attr('href', urls[i]).text(files[i / 2].name), ' ',
                $('<a href="#" tabindex="1" class="delete" onclick="removeTemp(this); return false;"><div></div></a>').attr('data-rmhref', urls[i + 1]),
                '<br />'));
        }
        var names = String($link.data('callback') || '').split('.'), owner = window;
        for (var n = 0; n < names.length - 1 && owner; n++) owner = owner[names[n]];
        if (owner && typeof owner[names[names.length - 1]] === 'function') owner[names[names.length - 1]](result);
    });
});
