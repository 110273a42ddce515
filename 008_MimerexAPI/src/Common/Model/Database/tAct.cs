/*
 * Maps dbo.tAct for Dapper.Contrib: a row tied to a ticket through liActHdTicketId, with sender
 * and recipient details, message headers, HTML body, spam fields, work and travel figures, and
 * read and waiting flags.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tAct")]
    public partial class tAct
    {
        public enum ActKinds
        {
            Html = 1
        }

        public enum EvaluationEnum
        {
            Important = 1,
            OfferSolution = 2
        }

        /// <summary>
        /// The values are explicit, so reordering these lines changes no number; a new member needs
        /// a value that none of the twelve uses.
        /// </summary>
        public enum HtmlObjectType
        {
            Act = 1,
            News = 2,
            Template = 3,
            Signature = 4,
            KB = 5,
            SolverInstruction = 6,
            PrintTemplate = 7,
            NewTicketFormTextBlock = 8,
            TicketStatusTransitionFormTextBlock = 9,
            RelatedTicketRule = 10,
            CompanyLogo = 11,
            MainPageBackground = 12
        }

        /// <summary>
        /// [Write(false)] keeps ActFromPerson out of Dapper.Contrib's Insert and Update; it is
        /// filled only when a query returns a column of that name.
        /// </summary>
        [Write(false)]
        public virtual string ActFromPerson { get; set; }

        public virtual string ActHtml { get; set; }

        public virtual int ActMarkId { get; set; }

        public virtual int? ActOperationId { get; set; }

        public virtual string ActSpamLevel { get; set; }

        public virtual string ActSpamStatus { get; set; }

        public virtual bool bNoCharge { get; set; }

        /// <summary>
        /// bWaitingForUser and WaitForUser are two separate columns, each written on insert and
        /// update, so setting one leaves the other as it was.
        /// </summary>
        public virtual bool bWaitingForUser { get; set; }

        public virtual int? CreatedByPersonId { get; set; }

        public virtual DateTime? dAct { get; set; }

        public virtual DateTime? dActRemoved { get; set; }

        public virtual DateTime dRecordCreated { get; set; }

        /// <summary>
        /// [Key] marks iActId as database-generated, so Insert omits it and returns the new
        /// identity.
        /// </summary>
        [Key]
        public virtual int iActId { get; set; }

        public virtual int? liActFromPersonId { get; set; }

        public virtual int liActHdTicketId { get; set; }

        public virtual int? liActKindId { get; set; }

        public virtual int? liActToPersonId { get; set; }

        public virtual string mActFromContact { get; set; }

        public virtual string mActNotice { get; set; }

        /// <summary>
        /// These three are nullable doubles: a lifted sum such as 2.5 + null gives null, so totals
        /// need GetValueOrDefault or a null check.
        /// </summary>
        public virtual double? nActTravelHours { get; set; }

        public virtual double? nActTravelKm { get; set; }

        public virtual double? nActWorkHours { get; set; }

        public virtual string sAct { get; set; }

        public virtual string sActAutoSubmitted { get; set; }

        public virtual string sActCc { get; set; }

        public virtual string sActFrom { get; set; }

        public virtual string sActFromCompany { get; set; }

        public virtual string sActFromDepartment { get; set; }

        public virtual string sActFromEmail { get; set; }

        public virtual string sActFromMobile { get; set; }

        public virtual string sActFromOffice { get; set; }

        public virtual string sActFromPhone { get; set; }

        public virtual string sActFromWorkPosition { get; set; }

        public virtual string sActMessageId { get; set; }

        public virtual string sActTo { get; set; }

        public virtual string sActToEmail { get; set; }

        public virtual bool UserRead { get; set; }

        public virtual bool WaitForUser { get; set; }
    }
}
