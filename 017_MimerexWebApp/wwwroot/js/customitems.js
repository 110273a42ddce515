// The custom items' Delete (the custom items list, a custom item's page): asks, deletes the items
// (CustomItem/Delete, the ids comma-separated) and shows the list again; a refusal shows its message.
function deleteCustomItem(itemsId) {
    ShowModalDialog([
        DialogButtonFactory.Destructive(),
        DialogButtonFactory.CancelDestructive()
    ], Localization.DoYouReallyWantToRemoveAllSelectedItems, Localization['Warning'], function (result) {
        if (result !== DialogButtons.Destructive) return;
        $.post(AppBase + 'CustomItem/Delete', { itemsId: String(itemsId) })
            .done(function () {
                if (typeof gridSettings !== 'undefined') {
                    gridSettings.$grid.alvaogrid('refresh');
                } else {
                    window.location.href = AppBase + 'CustomItems';
                }
            })
            .fail(function (xhr) {
                ShowModalDialog([DialogButtonFactory.Confirm()], xhr.responseText, Localization['Error']);
            });
    });
}
