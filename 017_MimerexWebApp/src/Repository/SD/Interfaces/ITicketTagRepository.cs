/*
 * Declares applying a nullable tag type to many tickets for a person, and listing the tag types
 * for a tPerson.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface ITicketTagRepository
{
	void SetTag(int personId, int? ticketTagTypeId, IEnumerable<int> ticketIds);

	IEnumerable<TicketTagType> GetTicketTagTypes(tPerson person);
}
