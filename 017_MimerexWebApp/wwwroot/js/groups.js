// The end of a group's Delete (the groups list's deleteGroup): deletes the groups that may go (ids,
// comma-separated, through Group/Delete), shows the groups list again and tells why the others stayed
// (a system group, a group in use, a group the person may not change).
function doRestOfDeletingGroup(notDeletedSystemRole, canDeleteAdministratorGroup, notDeletedUsedRole, ids, isDetail) {
    var warn = function () {
        if (!canDeleteAdministratorGroup) {
            ShowModalDialog([DialogButtonFactory.Confirm()], Localization.AccessDeniedRemoveGroupsOrUsers, Localization['Warning']);
        } else if (notDeletedSystemRole || notDeletedUsedRole) {
            ShowModalDialog([DialogButtonFactory.Confirm()], Localization.CannotBeRemoved, Localization['Warning']);
        }
    };

    if (!ids) {
        warn();
        return;
    }

    $.post(AppBase + 'Group/Delete', { ids: ids }, function () {
        if (isDetail) {
            window.location.href = AppBase + 'Groups';
            return;
        }
        gridSettings.$grid.alvaogrid('refresh');
        warn();
    });
}
