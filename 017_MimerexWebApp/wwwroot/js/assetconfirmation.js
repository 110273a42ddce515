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
