using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.TicketAlert")]
    public class TicketAlert
    {
        /// <summary>
        /// Alert type 0 is inactivity (written by the inactivity rules). A deadline alert is the
        /// alert of a request whose due date passed, a reaction alert that of a first reaction not
        /// kept, which is why each pair shares its id.
        /// </summary>
        public enum AlertType
        {
            Deadline = 1,
            RequestDueDate = Deadline,
            DeadlineAlert = Deadline,
            RequestFirstReactionNotKept = 2,
            ReactionAlert = RequestFirstReactionNotKept,
            RequestInternalTargetDueDate = 3,
            TaskInternalTargetDueDate = 4
        }

        /// <summary>Alert types of an approval near its deadline and near its escalation.</summary>
        public const int ApprovalNearDeadline = 5, ApprovalNearEscalation = 6;

        /// <summary>
        /// Identity column, filled in by the database on insert.
        /// </summary>
        [Key]
        public virtual int id { get; set; }
        /// <summary>
        /// Nullable; alert types keep separate templates for alerts with and without a parameter.
        /// </summary>
        public virtual Double? Param1 { get; set; }
        public virtual DateTime Raised { get; set; }
        public virtual int SeverityId { get; set; }
        public virtual int TicketAlertTypeId { get; set; }
        public virtual int TicketId { get; set; }
    }
}
