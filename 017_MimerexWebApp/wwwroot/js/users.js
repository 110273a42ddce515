// The commands of a selected user (the users list, a user's page, the team's list): delete or restore,
// hide or show, out of office, profile and password. Each does its work through the User (or Person)
// controller and then shows the list again (a list page: its grid) or the user's page again.
function refreshUsersPage() {
    if (typeof gridSettings !== 'undefined' && gridSettings.$grid.length) {
        // the user stays selected, with the commands of its new state
        if (typeof commandHandler !== 'undefined') {
            gridSettings.$grid.one('gridLoadCompleted', function () { commandHandler.refreshCommands(); });
        }
        gridSettings.$grid.alvaogrid('refresh');
    } else {
        window.location.reload();
    }
}

function removeOrRecoverUser(userId, remove) {
    var isDetail = typeof gridSettings === 'undefined';
    if (remove) {
        ShowModalDialog([
            DialogButtonFactory.Destructive(),
            DialogButtonFactory.CancelDestructive()
        ], Localization.DeleteNote, Localization['Warning'], function (result) {
            if (result === DialogButtons.Destructive) {
                $.post(AppBase + 'User/RemoveOrRecover', { userId: userId, removeUser: true, isDetail: isDetail, __RequestVerificationToken: antiForgeryToken() }, refreshUsersPage);
            }
        });
    } else {
        $.post(AppBase + 'User/RemoveOrRecover', { userId: userId, removeUser: false, isDetail: isDetail, __RequestVerificationToken: antiForgeryToken() }, refreshUsersPage);
    }
}

function showOrHideUser(userId, hide) {
    $.post(AppBase + 'User/ShowOrHide', { userId: userId, hideUser: hide, isDetail: typeof gridSettings === 'undefined', __RequestVerificationToken: antiForgeryToken() }, refreshUsersPage);
}

function setUserOutOfOffice(personId) {
    ShowModalWindow(AppBase + 'Person/SetOutOfOffice', { personId: personId }, refreshUsersPage);
}

function setUserProfile(personId) {
    ShowModalWindow(AppBase + 'User/SetProfile', { personId: personId }, refreshUsersPage);
}

function setUserPassword(personId) {
    ShowModalWindow(AppBase + 'User/SetPassword', { personId: personId });
}

// The detail the search's persons open beside a selected person (key): the person's detail (Person/Detail,
// as a partial, or its modal form) on the tab, and the person's own page.
function getPersonDetailOptions(key, tab, gridSettings, modal) {
    return {
        detailUrl: CreateUrl(AppBase + 'Person/Detail', { id: key, tab: tab || '', modal: !!modal }),
        newPageUrl: CreateUrl(AppBase + 'Person/Detail', { id: key }),
        gridSettings: gridSettings
    };
}
