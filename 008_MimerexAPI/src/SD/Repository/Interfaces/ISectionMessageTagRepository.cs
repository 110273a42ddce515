/*
 * Declares one internal read returning every TicketMessageTag.
 */
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces;

internal interface ISectionMessageTagRepository
{
	IEnumerable<TicketMessageTag> GetAll();
}
