/*
 * Notification switches for solvers and users, one per ticket event, as carried in the XML. Each
 * is a nullable bool, so a setting can be absent as well as true or false.
 */
namespace Mimerex.API.SD.Model.XmlExport
{
    public class NotificationSettingsXmlModel
    {
        public bool? NotifySolverOnHdTicketPassed { get; set; }

        public bool? NotifySolverOnHdTicketCreated { get; set; }

        public bool? NotifySolverOnHdTicketHdSectionChanged { get; set; }

        public bool? NotifySolverOnHdTicketOpen { get; set; }

        public bool? NotifySolverOnNewMessageReceived { get; set; }
        public bool? NotifyUserOnHdTicketCreated { get; set; }
        public bool? NotifyUserOnHdTicketDeadlineChanged { get; set; }
        public bool? NotifyUserOnHdTicketResolved { get; set; }
        public bool? NotifyUserOnHdTicketSolverOpen { get; set; }
        public bool? NotifySolverOnHdTicketReturnedToOperators { get; set; }
    }
}
