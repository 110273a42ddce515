// A process's workflow (Process/Workflow). createOrEditState opens a state's form (Process/EditState):
// a new state (stateId 0) at order, which its save stores it with, or the state stateId; saved, the form
// goes back to the workflow. The workflow shown as a list (the compiled _StatesList, each state's values in
// its data-data): $('.workflow-editor').workfloweditor(isPopup, processId, nextStateOrder) gives it its
// commands: "+ New state" (a normal state at nextStateOrder, an unusual one after the last unusual
// state), a state's edit and remove (Process/CanDeleteState, which tells why a state may not go, then
// Process/DeleteState), and moving a state by its gripper within its list, whose new places
// Process/MoveStates stores (the states before resolving from 2, after resolving from 1001, the unusual
// ones from 4000). New, Resolved and Closed keep their places.
function createOrEditState(processId, stateId, order, isPopup) {
    var params = { processId: processId, stateId: stateId, order: order };
    if (isPopup === true || isPopup === 'True') params.Popup = 'True';
    window.location.href = CreateUrl(AppBase + 'Process/EditState', params);
}

$.fn.workfloweditor = function (isPopup, processId, nextStateOrder) {
    var $editor = this;
    var stateOf = function (element) { return $(element).closest('li').data('data'); };
    var movable = function (li) {
        return $(li).closest('ul').hasClass('workflow-editor-sortable') && !$(li).is('.unsortable, .workflow-editor-states-state-resolved');
    };
    var moved = function (selector) {
        return $editor.find(selector).children('li').filter(function () { return movable(this); })
            .map(function () { return { Id: stateOf(this).Id }; }).get();
    };

    $editor.on('click', '.new-form-editor-new-button', function () {
        var order = nextStateOrder;
        if ($(this).hasClass('new-unusual-state')) {
            var $last = $editor.find('.workflow-editor-unusual-states > li').last();
            order = $last.length ? stateOf($last).Order + 1 : 4000;
        }
        createOrEditState(processId, 0, order, isPopup);
    });

    $editor.on('click', '.workflow-state-item-commands-edit', function () {
        var state = stateOf(this);
        createOrEditState(processId, state.Id, state.Order, isPopup);
    });

    $editor.on('click', '.workflow-state-item-commands-delete', function () {
        var state = stateOf(this);
        ShowModalDialog([DialogButtonFactory.Destructive(), DialogButtonFactory.CancelDestructive()],
            Localization.RemoveState + ' "' + $('<span>').text(state.TicketState).html() + '"?', Localization.Warning, function (button) {
                if (button !== DialogButtons.Destructive) return;
                $.get(AppBase + 'Process/CanDeleteState', { id: state.Id }, function (answer) {
                    if (!answer.ok) {
                        ShowModalDialog([DialogButtonFactory.Confirm()],
                            $('<span>').text(answer.message || Localization.ApprovalIsInProgressInThisState).html(), Localization.CannotBeRemoved);
                        return;
                    }
                    $.post(AppBase + 'Process/DeleteState', { id: state.Id }, function () { window.location.reload(); });
                });
            });
    });

    // A state dragged by its gripper takes the place of the movable state under the pointer.
    $editor.on('mousedown', '.workflow-state-item-grapper', function (e) {
        var $li = $(this).closest('li');
        if (!movable($li)) return;
        e.preventDefault();
        var before = $li.index();
        $li.addClass('workflow-editor-states-state-moving');
        $(document).on('mousemove.workfloweditor', function (e) {
            var over = $li.siblings('li').filter(function () {
                var r = this.getBoundingClientRect();
                return movable(this) && e.clientY >= r.top && e.clientY < r.bottom;
            })[0];
            if (!over) return;
            var r = over.getBoundingClientRect();
            if (e.clientY < r.top + r.height / 2) $li.insertBefore(over); else $li.insertAfter(over);
        }).on('mouseup.workfloweditor', function () {
            $(document).off('.workfloweditor');
            $li.removeClass('workflow-editor-states-state-moving');
            if ($li.index() === before) return;
            $.post(AppBase + 'Process/MoveStates', {
                NormalStates: moved('.workflow-editor-normal-states'),
                AfterResolvedStates: moved('.workflow-editor-after-resolved-states'),
                UnusualStates: moved('.workflow-editor-unusual-states')
            }, function () { window.location.reload(); });
        });
    });

    return this;
};
