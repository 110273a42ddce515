namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// The notifications a section can customize, in NotificationKind's order: each value is the
    /// index of that kind in SectionEditModel.CustomNotifications.
    /// </summary>
    public enum SectionNotifications
    {
        SolverWhenTicketCreated = NotificationKind.NotifySolverOnHdTicketCreated,
        SolverWhenNewComment = NotificationKind.NotifySolverOnNewMessageReceived,
        SolverWhenTicketReassigned = NotificationKind.NotifySolverOnHdTicketPassed,
        SolverWhenTicketOnPause = NotificationKind.NotifySolverOnHdTicketOpen,
        SolverWhenCallTransferred = NotificationKind.NotifySolverOnHdTicketHdSectionChanged,
        SolverWhenCallReturnedToGroup = NotificationKind.NotifySolverOnHdTicketReturnedToOperators,
        RequesterWhenTicketCreated = NotificationKind.NotifyUserOnHdTicketCreated,
        RequesterWhenTicketDeadlinedChanged = NotificationKind.NotifyUserOnHdTicketDeadlineChanged,
        RequesterWhenTicketOnSolved = NotificationKind.NotifyUserOnHdTicketResolved,
        RequesterWhenTicketOnPause = NotificationKind.NotifyUserOnHdTicketSolverOpen
    }
}
