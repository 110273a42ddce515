using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tActKind")]
    public partial class tActKind
    {
        public enum ActKind
        {
            Email = 1,
            PhoneCall = 2,
            // The act form's kinds, as the rows of dbo.tActKind number them.
            Meeting = 3,
            Letter = 4,
            VoiceMessage = 5,
            PaperNote = 6,
            Form = 7,
            Note = 8,
            Process = 9,
            Other = 10,
            Notification = 11,
            ActKind2 = 100,
            AutomaticLog = 101,
            Common = 102,
            EmailSent = 103,
            IncomingRequest = 104,
            InfoMessageAdd = 105,
            MAIL = 106,
            MailIncome = 107,
            Message = 108,
            PersonalNote = 109,
            RecordTicket = 110,
            ServiceDesk = 111,
            StateChange = 112,
            System = 113,
            TicketCreated = 114,
            TicketFromLocalAgent = 115,
            TicketNote = 116,
            TicketReceivedByMail = 117,
            ticketTransfer = 118,
            // The act form's solution, which offers the resolved states; no row names it: a guess
            // that collides with none.
            Solution = 119
        }
    }
}
