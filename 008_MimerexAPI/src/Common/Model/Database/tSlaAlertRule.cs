/*
 * Maps dbo.tSlaAlertRule for Dapper.Contrib: a rule tied to one SLA by the non-nullable liSlaId.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSlaAlertRule")]
    public partial class tSlaAlertRule
    {
        public virtual DateTime? dSummaryLastSent { get; set; }

        /// <summary>
        /// The hour thresholds are double?, so a rule can leave any of them unset, and fractions
        /// are allowed: 1.5 is ninety minutes.
        /// </summary>
        public virtual double? fDeadlineExpireHours { get; set; }

        public virtual double? fInactiveHours { get; set; }

        public virtual double? FirstReactionExpireHours { get; set; }

        public virtual double? fRepeatEveryHours { get; set; }

        public virtual double? fSummarySendHour { get; set; }

        /// <summary>
        /// [Key] on id makes it database-generated, so Insert omits it.
        /// </summary>
        [Key]
        public virtual int id { get; set; }

        public virtual double? InternalTargetExpireHours { get; set; }

        public virtual int? liInactiveRoleStringId { get; set; }

        public virtual int liSlaId { get; set; }

        public virtual int? liToRoleStringId { get; set; }

        public virtual bool SendByEmail { get; set; }

        public virtual int TicketAlertSeverityId { get; set; }
    }
}
