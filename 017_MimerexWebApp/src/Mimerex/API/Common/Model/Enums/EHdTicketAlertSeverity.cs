namespace Mimerex.API.Common.Model.Enums
{
    /// <summary>
    /// TicketAlertSeverity ids (TicketAlert.SeverityId). dbo.spUpdateTicketAlert takes the alert
    /// with the highest id as the ticket's top alert, so the more severe the higher the id; no row
    /// gives the numbers.
    /// </summary>
    public enum EHdTicketAlertSeverity
    {
        HdTicketAlertSeverityLow = 1,
        HdTicketAlertSeverityMedium = 2,
        HdTicketAlertSeverityHigh = 3,
    }
}
