// The form editor of a service's new-request form or a state's form (FormEditor/EditFieldsForNewTicketFormInit,
// FormEditor/EditStateFormInit: #form-editor with its items, the compiled _Field and _TextBlockField). An item
// moves by its gripper, opens its settings (expand) and leaves the form (remove); a field is added from the
// fields the form may show (FormEditor/SuggestFields) or made anew (FormEditor/CreateNewFormField), a custom
// field and a text block are edited in a modal. $('#form-editor').formEditor(arg, operation) runs the page's
// commands: saveAndExit (the items in their order, with the form's settings, through FormEditor/SaveStateForm,
// then the page's form back to the service or the state), setTicketTemplateShowModal and setDefaultTemplate
// (the default template, saved with the form), setTextBlockShowModal (arg: the text block), openJavascriptPopup
// and changeType (arg: true the form editor, false a custom form's address).
(function () {
    var types = 'Mimerex.WebApp.Models.Sections.FormEditor.';
    var newOrder = 0;

    function ints(text) {
        return $.map(String(text || '').split(','), function (v) { return v === '' ? null : +v; });
    }

    // The form as SectionFormEditorModel (its items typed for SaveStateForm): an item's order is its place,
    // two half-width fields that shared a row keep sharing it.
    function model($editor) {
        var items = [], order = -1, previous = null, column = 0;
        var $name = $editor.find('.new-form-editor-item-request-name');
        var nameShown = !$name.length || $name.find('input[name="column.IsNameShown"]:checked').val() !== 'False';
        $editor.children('.new-form-editor-item, .new-form-editor-section').each(function () {
            var $item = $(this), key = $item.is('[data-val]') ? $item.attr('data-order') : null;
            if (key !== null && key === previous && column === 0) {
                column = 1;
            } else {
                order++;
                column = 0;
            }
            previous = key;
            if ($item.is('.new-form-editor-section')) {
                items.push({ $type: types + 'SectionModel, Mimerex.WebApp', Id: +$item.attr('data-id'), Title: $item.attr('data-title'),
                    Expand: $item.attr('data-expand') === 'True', AnotherSectionOccurrences: JSON.parse($item.attr('data-occurrences') || 'null'), Order: order, ColSpan: 2 });
            } else if ($item.is('[data-type=6]')) {
                items.push({ $type: types + 'TextBlockModel, Mimerex.WebApp', Id: +$item.attr('data-id'), Order: order, ColSpan: 2,
                    TextHtml: $.trim($item.find('.new-form-editor-item-header-name-html').html()),
                    IntextImagesUniqueUploadId: $.trim($item.find('.new-form-editor-item-header-name-guid').text()) });
            } else if (nameShown || !$item.is($name)) {
                items.push({ $type: types + 'ColumnModel, Mimerex.WebApp', Id: +$item.attr('data-val'), Title: $item.attr('data-title'),
                    TableName: $item.attr('data-tableName'), ColumnName: $item.attr('data-colName'), Type: +$item.attr('data-type'),
                    Order: order, Column: column, Required: $item.find('.bool-field__input').is(':checked') });
            }
        });
        var $description = $editor.find('[name="data.CustomDescriptionFieldName"]');
        return {
            Mode: $editor.data('mode'),
            ProcessId: $editor.data('process-id'),
            StateId: $editor.data('state-id'),
            SectionIds: ints($editor.attr('data-section-ids')),
            Popup: $('#form #Popup').val() === 'True',
            FormItems: items,
            RequestNameTemplate: nameShown ? null : $name.find('input[name=template]').val(),
            CustomUrl: $editor.find('#CustomUrl').val() || null,
            CustomUrlEnabled: true,
            ObjectsFieldName: $editor.find('.ObjectsFieldName').val() || null,
            ObjectClasses: ints($editor.attr('data-object-classes')),
            UseDescriptionFieldName: $editor.find('[name="data.UseDescriptionFieldName"]:checkbox').is(':checked'),
            CustomDescriptionFieldName: $description.length ? $description.val() : null,
            MultiEditRequestNameEnabled: $editor.find('[name$=MultiEditRequestNameEnabled]:checkbox').is(':checked'),
            MultiEditObjectsFieldNameEnabled: $editor.find('[name$=MultiEditObjectsFieldNameEnabled]:checkbox').is(':checked'),
            MultiEditObjectEnabled: $editor.find('[name$=MultiEditObjectEnabled]:checkbox').is(':checked'),
            MultiEditTicketDescriptionCustomNameEnabled: $editor.find('[name$=MultiEditTicketDescriptionCustomNameEnabled]:checkbox').is(':checked'),
            DefaultTicketTemplateId: +$editor.attr('data-default-ticket-template-id') || null
        };
    }

    // A field's markup (a field the form may show, or a custom field made or edited) put on the form: a new
    // row of its own.
    function placeField($editor, html, $replaced) {
        var $field = $($.parseHTML($.trim(html), document, true)).filter('.new-form-editor-item').attr('data-order', --newOrder);
        if ($replaced && $replaced.length) $replaced.replaceWith($field); else $editor.append($field);
        return $field;
    }

    var operations = {
        saveAndExit: function ($editor) {
            var form = model($editor);
            var $template = $editor.find('.new-form-editor-item-request-name input[name=template]');
            $editor.find('#new-form-editor-item-template-field-mandatory').toggle(form.RequestNameTemplate === '');
            $editor.find('#new-form-editor-item-template-field-length').toggle((form.RequestNameTemplate || '').length > 1024);
            if (form.RequestNameTemplate === '' || (form.RequestNameTemplate || '').length > 1024) {
                $template.trigger('focus');
                return;
            }
            displayLoader(true);
            $.post(AppBase + 'FormEditor/SaveStateForm', { fields: JSON.stringify(form) })
                .done(function () { $('#form').trigger('submit'); })
                .fail(function () { displayLoader(false); });
        },
        setTicketTemplateShowModal: function ($editor) {
            ShowModalWindowPost(AppBase + 'FormEditor/SetDefaultTicketTemplate',
                { defaultTemplateId: +$editor.attr('data-default-ticket-template-id') || 0, sectionIds: ints($editor.attr('data-section-ids')) });
        },
        setDefaultTemplate: function ($editor, templateId) {
            $editor.attr('data-default-ticket-template-id', +templateId || '');
        },
        setTextBlockShowModal: function ($editor, item) {
            var $item = $(item);
            ShowModalWindowPost(AppBase + 'FormEditor/CreateOrUpdateTextBlockField', {
                textBlockId: +$item.attr('data-id') || 0,
                htmlText: $.trim($item.find('.new-form-editor-item-header-name-html').html()),
                guid: $.trim($item.find('.new-form-editor-item-header-name-guid').text()),
                mode: $editor.data('mode')
            }, function (html) {
                $item.find('.new-form-editor-item-header-name-html').html(html);
                $item.find('.new-form-editor-item-header-name-text').text($('<div>').html(html).text());
            });
        },
        openJavascriptPopup: function ($editor) {
            openPopup(null, CreateUrl(AppBase + 'FormEditor/Javascript', { sectionId: ints($editor.attr('data-section-ids'))[0] || 0, statusId: $editor.data('state-id') || 0 }) + '&');
        },
        changeType: function ($editor, isEditor) {
            $editor.find('.new-form-editor-custom-url').prop('hidden', !!isEditor);
            if (isEditor) $editor.find('#CustomUrl').val(''); else $editor.find('#CustomUrl').trigger('focus');
        }
    };

    $.fn.formEditor = function (arg, operation) {
        var $editor = this.first();
        if (operations[operation]) operations[operation]($editor, arg);
        return this;
    };

    $(function () {
        var $editor = $('#form-editor');
        if (!$editor.length) return;

        $editor.on('click', '.new-form-editor-item-header-commands-command-expand-field', function () {
            $(this).closest('.new-form-editor-item').toggleClass('new-form-editor-item-expanded');
        });
        $editor.on('click', '.new-form-editor-item-header-commands-command-remove-from-form .command-img', function () {
            $(this).closest('.new-form-editor-item').remove();
        });
        $editor.on('click', '.new-form-editor-item-header-commands-command-edit-field .command-img:not([onclick])', function () {
            var $item = $(this).closest('.new-form-editor-item');
            ShowModalWindow(AppBase + 'FormEditor/CreateNewFormField', { id: $item.attr('data-val') }, function (answer) {
                placeField($editor, JSON.parse(answer).html, $item);
            });
        });
        $editor.on('change', '[name="data.UseDescriptionFieldName"]:checkbox', function () {
            $editor.find('[name="data.CustomDescriptionFieldName"]').prop('readonly', !this.checked);
        });
        $editor.on('change', '.new-form-editor-item-request-name input[name="column.IsNameShown"]', function () {
            $editor.find('.new-form-editor-item-template-field, .new-form-editor-item-insert-in-template').toggleClass('new-form-editor-item-template-field-hidden', this.value === 'True');
        });

        // An item dragged by its gripper takes the place of the item under the pointer.
        $editor.on('mousedown', '.new-form-editor-item-header-gripper[class*=icon-]', function (e) {
            var $item = $(this).closest('.new-form-editor-item');
            e.preventDefault();
            $item.addClass('new-form-editor-item-moving');
            $(document).on('mousemove.formeditor', function (e) {
                var over = $item.siblings('.new-form-editor-item, .new-form-editor-section').filter(function () {
                    var r = this.getBoundingClientRect();
                    return e.clientY >= r.top && e.clientY < r.bottom && !$(this).is('.new-form-editor-item-request-name, .new-form-editor-item-requested-for');
                })[0];
                if (!over) return;
                var r = over.getBoundingClientRect();
                if (e.clientY < r.top + r.height / 2) $item.insertBefore(over); else $item.insertAfter(over);
            }).on('mouseup.formeditor', function () {
                $(document).off('.formeditor');
                $item.removeClass('new-form-editor-item-moving');
            });
        });

        // The fields the form may show and doesn't, as the person types (all of them on an empty text).
        var $add = $('.new-form-editor-add-field'), $list = $('.new-form-editor-add-list'), timer;
        $add.on('input focus', function () {
            clearTimeout(timer);
            timer = setTimeout(function () {
                var shown = $editor.children('[data-val]').map(function () { return $(this).attr('data-val'); }).get();
                $.get(AppBase + 'FormEditor/SuggestFields', $.param({ Type: 'suggestion', Query: $add.val(), mode: $editor.data('mode'), processId: $editor.data('process-id'),
                    sectionIds: ints($editor.attr('data-section-ids')), excludedColumnIds: shown }, true), function (fields) {
                    $list.empty();
                    $.each(fields, function (i, field) {
                        $('<li class="new-form-editor-add-list-item"></li>').text(field.text).data('field', field).appendTo($list);
                    });
                });
            }, 300);
        });
        $list.on('click', '.new-form-editor-add-list-item', function () {
            placeField($editor, $(this).data('field').render);
            $list.empty();
            $add.val('');
        });
        $('.new-form-editor-new-field').on('click', function () {
            ShowModalWindow(AppBase + 'FormEditor/CreateNewFormField', {}, function (answer) {
                placeField($editor, JSON.parse(answer).html);
            });
        });
    });
})();
