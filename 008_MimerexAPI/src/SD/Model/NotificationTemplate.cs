namespace Mimerex.API.SD.Model;

/// <summary>
/// Names of the custom notification templates (the notification kinds of tEmailTemplate) the
/// notifications name through nameof.
/// </summary>
public enum NotificationTemplate
{
    NotifySolverOnHdTicketCreated,
    NotifySolverOnNewMessageReceived
}
