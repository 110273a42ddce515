// The commands of selected services (the services list, a service's page): delete or restore a service
// (Section/RemoveOrRecover, which tells why a service could not change) and rewrite the team roles of
// several services from another service (Rights/ReplaceAllSectionRights). Each then shows the services
// again (the list's grid or tree, or the page). Below them: the services list's tree and the service
// forms' notification buttons.
function refreshSectionsPage() {
    var $grid = $('#Hd-HdSectionListCtrl');
    if ($grid.length) {
        $grid.alvaogrid('refresh');
    } else if ($('.sectionContent #tree').length) {
        refreshSectionsTree(sectionHelper.SelectedSectionId);
    } else {
        window.location.reload();
    }
}

// A service's rights after their form or removal (Views/Section/Rights, Views/Slas/SectionSlasRights): the
// rights' grid loaded again, and the services' list or tree beside it, where the page shows one.
function refreshGridAndSectionsFromPopup() {
    gridSettings.$grid.alvaogrid('refresh');
    if ($('#Hd-HdSectionListCtrl').length || $('.sectionContent #tree').length) refreshSectionsPage();
}

function removeOrRecoverSection(sectionId, remove, isSection) {
    var post = function () {
        $.post(AppBase + 'Section/RemoveOrRecover', { sectionId: sectionId, removeSection: remove }, function (data) {
            if (data && data.result === false) {
                ShowModalDialog([DialogButtonFactory.Confirm()], data.message, Localization['Warning']);
                return;
            }
            refreshSectionsPage();
        });
    };

    if (!remove) {
        post();
        return;
    }
    ShowModalDialog([
        DialogButtonFactory.Destructive(),
        DialogButtonFactory.CancelDestructive()
    ], Localization.WarningRemoveSelectedItems, Localization['Warning'], function (result) {
        if (result === DialogButtons.Destructive) post();
    });
}

function replaceMultipleSectionsRights(selectedSections) {
    ShowModalWindow(AppBase + 'Rights/ReplaceAllSectionRights', { sectionId: 0, multiSelectedSectionsIds: selectedSections.SelectedIds.toString() }, refreshSectionsPage);
}

// The services list shown as a tree (#tree, its services from the #sections field the tree partial
// gives, a service's services from Sections/ExpandSectionsTree when it is opened): a service clicked is the page's selection, as a row of the list's table is (its commands in
// the bar, its detail beside the tree).
var sectionsTree = null;

function initTree() {
    sectionsTree = new mar10.Wunderbaum({
        element: document.getElementById('tree'),
        source: JSON.parse($('.sectionContent #sections').val() || '[]'),
        selectMode: 'single',
        iconMap: {
            expanderExpanded: 'bi icon-ic_fluent_' + LAYOUT_GLOBAL.icons.treeCollapse,
            expanderCollapsed: 'bi icon-ic_fluent_' + LAYOUT_GLOBAL.icons.treeExpand,
            loading: 'bi wb-expander-spinner'
        },
        // a service's services, loaded when it is opened
        lazyLoad: function (e) {
            return { url: CreateUrl(AppBase + 'Sections/ExpandSectionsTree', { sectionId: e.node.key, showRemoved: !sectionHelper.HideRemoved }) };
        },
        activate: function (e) {
            var node = e.node, data = node.data;
            sectionHelper.setSelectedSection(parseInt(node.key, 10), data.sectionRemoved, 1, data.homePage, data.isFolder, !!(node.children && node.children.length));
            sectionHelper.TargetSectionId = data.targetSectionId;
            $('.layout_body_detail').detail(null, {
                detailUrl: CreateUrl(AppBase + 'Sections/GetDetail', { sectionId: node.key }),
                newPageUrl: CreateUrl(AppBase + 'Section/SectionDetail', { id: node.key })
            });
            sectionHelper.callCommands();
        }
    });
    var selected = sectionsTree.findKey(parseInt($('.sectionContent #selectedSectionId').val(), 10));
    if (selected) selected.setActive();
}

// Shows the services anew (as the tree, removed ones as the page shows them) with sectionId selected
// (and, with expand, its services open), or the page with nothing selected when it is gone.
function refreshSectionsTree(sectionId, expand) {
    if (!$('.sectionContent #tree').length) {
        refreshSectionsPage();
        return;
    }
    $.post(AppBase + 'Sections/ShowSectionAsTreeOrGrid', { showRemoved: !sectionHelper.HideRemoved }, function (html) {
        $('.sectionContent').html(html);
        initTree();
        var node = sectionsTree.findKey(parseInt(sectionId, 10));
        if (node) {
            node.setActive();
            if (expand) node.setExpanded();
        } else {
            sectionHelper.reset(false);
            $('.layout_body_detail').detail('close', true);
            sectionHelper.callCommands();
        }
    });
}

// The count of the list's rows, which the page hides when it leaves the table: this site's bar shows
// no count, so there is none to show or hide.
function totalCountElementsControl(show) {
}

// The service forms' notifications (a service's, several services'): an event's Define button (its
// select's id with Button for Combo) is offered while the event's select sends the custom
// notification ("2"), not the standard one ("1").
function hideShowNotificationButton(select) {
    $('#' + escapeJQuerySelector(select.id.replace(/Combo$/, 'Button'))).toggle($(select).val() === '2');
}

// A service's mail loading settings (Views/Section/_EditLoadingMessages): the blocks that its source
// (MailServerConnectionTypeId: 1 none, 2 Microsoft Graph API, 3 Exchange server, 4 IMAP) uses, as the
// service's Edit keeps their values, and for the Exchange server the fields of the authentication chosen
// (EwsAuthType: OAuth, the application's client, tenant, secret and mailbox; Basic, login and password).
var mailSourceBlocks = {
    '.imapServer': [4], '.authentication-type': [3], '.ews-server-name': [3], '.authentication-graphi-api-description': [2],
    '.msGraphApiOperations': [2], '.exchangeOperations': [2, 3], '.exImapDeleteOperation': [2, 3, 4]
};

function showMailSourceBlocks($form) {
    var source = parseInt($form.find('[name=MailServerConnectionTypeId]').val(), 10);
    $.each(mailSourceBlocks, function (selector, sources) {
        $form.find(selector).toggle(sources.indexOf(source) >= 0);
    });
    var oauth = source === 2 || source === 3 && $form.find('[name=EwsAuthType]:checked').val() === 'OAuth';
    $form.find('.authentication-oauth').toggle(oauth);
    $form.find('.authentication-basic').toggle(source === 4 || source === 3 && !oauth);
}

// The authentication chosen (type: the radio's id, OAuth or Basic).
function changeAuthType(type) {
    showMailSourceBlocks($('#' + escapeJQuerySelector(type)).closest('form'));
}

// "Move read messages to" (its check box): the folder's field shown while it is checked.
function messageFolderShow(checkbox) {
    $(checkbox).closest('.admin-row').find('.messagesFolder').toggle(checkbox.checked);
}

$(document).on('change', '[name=MailServerConnectionTypeId]', function () {
    showMailSourceBlocks($(this).closest('form'));
});

$(function () {
    $('.authentication-type').closest('form').each(function () {
        showMailSourceBlocks($(this));
        $(this).find('[onchange^=messageFolderShow]').each(function () { messageFolderShow(this); });
    });
});

// The services' tile in their form (Views/Sections/_EditServiceCatalogue): the icon chosen (LibraryIconId;
// iconChanged: a new one, whose image is asked again) on the tile's colour, as a square (TileType 0) or
// with a ribbon of the colour under the icon (1). An icon chosen in the icons' modal (Section/ChangeIcon)
// becomes the form's.
function updateIconPreview(iconChanged) {
    var iconId = parseInt($('#LibraryIconId').val(), 10);
    var $image = $('#IconPreviewImage');
    if (iconId > 0 && (iconChanged || !$image.attr('src'))) $image.attr('src', CreateUrl(AppBase + 'Section/Icon', { Id: iconId }));
    var color = $('#TileColorHex').val() || '';
    var ribbon = $('#TileType').val() === '1';
    $('#IconPreview .section-icon-image').css({ display: 'inline-block', backgroundColor: ribbon ? '' : color, borderBottom: ribbon ? '8px solid ' + color : '' });
}

$(document).on('sectionIconSelected', function (e, iconId) {
    if (!$('#IconPreview').length || !iconId) return;
    $('#LibraryIconId').val(iconId);
    updateIconPreview(true);
});

$(function () {
    if ($('#IconPreview').length) updateIconPreview(true);
});

// The multi-edit forms' boxes (class or data-function ControlEnabledDisabled: the services' Edit, the form editor's
// fields): the fields beside a box (in its row, .multiselectCheckbox or .multiedit-form-item; for a box alone in its
// row, in the rows after it up to the next box's) are enabled while it is ticked and disabled, so not posted, while
// it isn't: on load and on change.
var enabledDisabledBoxes = '.ControlEnabledDisabled, [data-function="ControlEnabledDisabled"]';

function controlEnabledDisabled(box) {
    var $row = $(box).closest('.multiselectCheckbox, .multiedit-form-item');
    var $fields = $row.find(':input').not(box);
    if (!$fields.length) $fields = $row.nextUntil('.multiselectCheckbox, .multiedit-form-item').find(':input');
    $fields.prop('disabled', !box.checked);
}

$(document).on('change', enabledDisabledBoxes, function () { controlEnabledDisabled(this); });

$(function () {
    $(enabledDisabledBoxes).each(function () { controlEnabledDisabled(this); });
});

// The services' Edit draws the tile colour as its picker (TileColorPicker, TileColorField) beside the hidden
// TileColorHex, which the save reads: a colour typed or chosen in the picker goes into it.
$(document).on('change', 'input.TileColorField:not([name="TileColorHex"])', function () {
    $(this.form).find('[name="TileColorHex"]').val(this.value);
});
