/*
 * Declares act storage: insert returning an int, read by id, update, per-person read checks, and
 * lookups keyed by ticket id. It also declares moving acts between tickets and queries that take a
 * system person id.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IActRepository
{
	int Insert(tAct act);
	void ChangeTicketId(int sourceTicketId, int destinationTicketId);
	tAct GetById(int actId);
	void Update(tAct act);
	bool CanRead(int actId, int personId, int personLocaleId, int ticketId);
	tAct GetLastMessageToRequester(int ticketId);
	tAct GetLastProcessFromRequester(int ticketId);
	int GetReopenAttemptsCount(int ticketId, string fromEmail);
	IEnumerable<tAct> GetTicketCommunicationActs(int ticketId, int systemPersonId);
	/// <summary>
	/// checkImportantAndRequester is true unless the caller passes false.
	/// </summary>
	int GetTicketIdOfCommunicationAct(int actId, int systemPersonId, bool checkImportantAndRequester = true);
	string GetInitialActMessage(int ticketId);
	int GetTicketIdByActId(int actId);
}
