/*
 * Declares tag storage for tickets: batch removal, single creation and listing all tags of one
 * ticket id.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketTagRepository
    {
        void Remove(IEnumerable<TicketTag> ticketTags);

        void Create(TicketTag ticketTag);

        IEnumerable<TicketTag> GetAll(int ticketId);
    }
}
