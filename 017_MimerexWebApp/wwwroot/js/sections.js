// The commands of selected services (the services list, a service's page): delete or restore a service
// (Section/RemoveOrRecover, which tells why a service could not change) and rewrite the team roles of
// several services from another service (Rights/ReplaceAllSectionRights). Each then shows the services
// again (the list's grid, or the page).
function refreshSectionsPage() {
    var $grid = $('#Hd-HdSectionListCtrl');
    if ($grid.length) {
        $grid.alvaogrid('refresh');
    } else {
        window.location.reload();
    }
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
