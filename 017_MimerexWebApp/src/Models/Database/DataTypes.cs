/*
 * Gives web app names to ticket alert type numbers, each copied from the shared
 * TicketAlert.AlertType values.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models.Database
{
    public static class DataTypes
    {
        /// <summary>TicketAlert.TicketAlertTypeId as dbo.spUpdateTicketAlert writes it.</summary>
        public enum TicketAlertTypeEnum
        {
            /// <summary>
            /// Takes its number from the shared constant, so the two stay equal after a rebuild.
            /// </summary>
            InternalTargetDeadline = TicketAlert.AlertType.RequestInternalTargetDueDate,
        }
    }
}
