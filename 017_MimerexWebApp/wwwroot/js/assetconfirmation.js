// The asset confirmation (Views/AssetCheck/_AssetConfirmationModal), opened in a modal from the portal and
// from a person's asset: each asset's answer (Found "true"/"false": accepted or refused, or found or not;
// Check "true" for an asset check, with its Note and Reason) goes as the JSON list "assets" to
// AssetCheck/AssetConfirmationPost; the documents ticked are signed first (MyDocuments/SignMultipleDocuments).

function openAssetConfirmation() {
    return ShowModalWindow(CreateUrl(AppBase + 'AssetCheck/AssetConfirmation'));
}

function postAssetConfirmation(button) {
    var $form = $(button).closest('.asset-confirmation');
    var assets = $form.find('.asset-confirmation__asset').map(function () {
        var $row = $(this);
        return {
            Id: $row.data('id'), Check: String($row.data('check')),
            Found: $row.find('input[type=radio]:checked').val() || null,
            Note: $row.find('[name=note]').val() || null, Reason: $row.find('[name=reason]').val() || null
        };
    }).get();
    var documentIds = $form.find('[name=documentIds]:checked').map(function () { return this.value; }).get();
    var postAssets = function () {
        return $.post($form.data('url'), { assets: JSON.stringify(assets) }, function () { closeModalDialog($form); });
    };
    if (documentIds.length) {
        $.post($form.data('sign-url'), $.param({ documentIds: documentIds, psswd: $form.find('[name=psswd]').val() }, true)).then(postAssets);
    } else {
        postAssets();
    }
}

// The asset check's note form (Views/AssetCheck/_Note) for the asset id: its found / not found choice (the
// inputs named by the asset's id in .inventory-table-data, which carry data-found) keeps the note and reason
// saved (updateChoice; a note of an assignment isn't the choice's) to go with the answers.
function updateNoteGrid(id, note, reason, updateChoice) {
    if (!updateChoice) return;
    $('.inventory-table-data').find('input[name="' + id + '"]').attr({ 'data-note': note, 'data-reason': reason || '' });
}

// The note form closed unsaved: the asset's choice is taken back (remove: "not found" wants the note that
// wasn't given), or stays.
function resetDoubleCheckboxSelection(id, remove) {
    if (!remove) return;
    $('.inventory-table-data').find('input[name="' + id + '"]').prop('checked', false).removeAttr('data-found');
}
