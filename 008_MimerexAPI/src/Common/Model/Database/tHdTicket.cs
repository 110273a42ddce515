/*
 * Maps one row of dbo.tHdTicket for Dapper.Contrib. No property is marked [Write(false)], so every
 * property here is part of each Insert and Update column list and must match a table column by
 * name. The caller sets the key. Nullable dates and ids let a ticket lack a deadline, a solver or
 * a resolution; non-nullable ones such as liHdTicketUserPersonId are always written, as 0 when
 * left unset.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdTicket")]
    public partial class tHdTicket
    {
        public virtual string AIDescription { get; set; }

        public virtual int? ApprovalId { get; set; }

        public virtual int? ClosedByPersonId { get; set; }

        public virtual DateTime? ClosedDate { get; set; }

        public virtual DateTime? CurrentSlaPauseStart { get; set; }

        public virtual DateTime? dHdTicket { get; set; }

        public virtual DateTime? dHdTicketDeadline { get; set; }

        public virtual DateTime? dHdTicketReceived { get; set; }

        public virtual DateTime? dHdTicketRemoved { get; set; }

        public virtual DateTime? dHdTicketResolved { get; set; }

        public virtual string FeedbackComment { get; set; }

        /// <summary>
        /// The feedback scores are int?, so null keeps "no answer" apart from a score of 0.
        /// </summary>
        public virtual int? FeedbackExpertise { get; set; }

        public virtual int? FeedbackGeneral { get; set; }

        public virtual Guid? FeedbackLinkId { get; set; }

        public virtual int? FeedbackProfessionality { get; set; }

        public virtual int? FeedbackSolveSpeed { get; set; }

        public virtual string FirstActText { get; set; }

        public virtual int? FirstReactionActId { get; set; }

        public virtual DateTime? FirstReactionDeadline { get; set; }

        public virtual int? FirstReactionTriggeredByActId { get; set; }

        public virtual string FullTextSearch { get; set; }

        /// <summary>
        /// [ExplicitKey] means Insert sends this value instead of reading back a generated one, so
        /// assign a unique id before inserting.
        /// </summary>
        [ExplicitKey]
        public virtual int iHdTicketId { get; set; }

        public virtual int? iHdTicketSolverOrder { get; set; }

        /// <summary>
        /// Impact and Urgency are non-nullable ints while Priority is int?, so only Priority can
        /// stay unset in a row.
        /// </summary>
        public virtual int Impact { get; set; }

        public virtual string InternalTarget { get; set; }

        public virtual DateTime? InternalTargetDeadline { get; set; }

        public virtual bool IsSample { get; set; }

        public virtual string Keywords { get; set; }

        public virtual DateTime? LastActionDate { get; set; }

        public virtual int liHdTicketHdCsNodeId { get; set; }

        public virtual int liHdTicketHdSectionId { get; set; }

        public virtual int? liHdTicketResolvedPersonId { get; set; }

        public virtual int liHdTicketSlaId { get; set; }

        /// <summary>
        /// This is nullable, unlike liHdTicketUserPersonId and RequestedForPersonId, so a ticket
        /// can exist with no solver person set; SolverGroupRoleId is nullable in the same way.
        /// </summary>
        public virtual int? liHdTicketSolverPersonId { get; set; }

        public virtual int? liHdTicketStartingActId { get; set; }

        public virtual int liHdTicketUserPersonId { get; set; }

        public virtual string mHdTicketNotice { get; set; }

        public virtual string mHdTicketUserContact { get; set; }

        public virtual DateTime? NextActionDeadline { get; set; }

        public virtual DateTime? OriginalDeadline { get; set; }

        public virtual int? Priority { get; set; }

        public virtual int? RelatedAccountId { get; set; }

        public virtual int RequestedForPersonId { get; set; }

        /// <summary>
        /// SectionName, SLAname, SolverName, StateName and TicketPriority carry no [Write(false)],
        /// so Dapper.Contrib writes whatever they hold along with the ids beside them.
        /// </summary>
        public virtual string SectionName { get; set; }

        public virtual string sHdTicket { get; set; }

        public virtual string sHdTicketDeviceCode { get; set; }

        public virtual string sHdTicketGroup { get; set; }

        public virtual string sHdTicketMessageTag { get; set; }

        public virtual string sHdTicketRef { get; set; }

        public virtual string sHdTicketUser { get; set; }

        public virtual string sHdTicketUserCompany { get; set; }

        public virtual string sHdTicketUserDepartment { get; set; }

        public virtual string sHdTicketUserEmail { get; set; }

        public virtual string sHdTicketUserMobile { get; set; }

        public virtual string sHdTicketUserOffice { get; set; }

        public virtual string sHdTicketUserPhone { get; set; }

        public virtual string sHdTicketUserWorkPosition { get; set; }

        public virtual string sHdTicketWaitingForEmail { get; set; }

        public virtual DateTime? ShiftedDeadline { get; set; }

        public virtual DateTime? ShiftedFirstReactionDeadline { get; set; }

        public virtual string SLAname { get; set; }

        /// <summary>
        /// SlaPausedHours, WaitedForUserHours, WorkHours, TravelHours and TravelKm are double?, so
        /// a null value stays distinct from 0.0.
        /// </summary>
        public virtual double? SlaPausedHours { get; set; }

        public virtual string SolverEmail { get; set; }

        public virtual int? SolverGroupRoleId { get; set; }

        public virtual string SolverName { get; set; }

        public virtual string StateName { get; set; }

        public virtual double? SumOfAllOpeningHoursIntervalsToCurrentTarget { get; set; }

        public virtual int TableId { get; set; }

        public virtual string TicketPriority { get; set; }

        public virtual int TicketStateId { get; set; }

        public virtual int? TopTicketAlertId { get; set; }

        public virtual double? TravelHours { get; set; }

        public virtual double? TravelKm { get; set; }

        public virtual int Urgency { get; set; }

        public virtual string UserEmail2 { get; set; }

        public virtual string UserPhone2 { get; set; }

        public virtual double? WaitedForUserHours { get; set; }

        public virtual int? WaitingActId { get; set; }

        public virtual double? WorkHours { get; set; }
    }
}
