using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Provides DB operation for database layer of <see cref="TicketAlert"/> objects.
    /// </summary>
    internal interface ITicketAlertRepository
    {
        /// <summary>
        /// Checks if an item with the same key value exists.
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <param name="alertType">Alert severity type</param>
        /// <param name="severityId">Critical, Warning, or Ok</param>
        /// <param name="param1">Hours</param>
        /// <returns>true if exists, false if not</returns>
        bool ExistByParams(int ticketId, int alertType, int severityId, double? param1);

        /// <summary>
        /// Inserts item to databse.
        /// </summary>
        /// <param name="ticketAlert">Item to insert</param>
        void Insert(TicketAlert ticketAlert);

        /// <summary>
        /// Recalculates Ticket ALert items for selected ticket and ticket ALert types.
        /// </summary>
        /// <param name="ticketId">ID of ticket</param>
        /// <param name="ticketAlertTypes">List of ticket alert types</param>
        void RecalcForTicketByTypes(int ticketId, params IEnumerable<int> ticketAlertTypes);
    }
}
