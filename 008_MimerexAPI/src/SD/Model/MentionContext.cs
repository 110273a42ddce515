/*
 * Values run from 0 to 7, so the default zero means NewTicketDescription.
 */
namespace Mimerex.API.SD.Model;

public enum MentionContext
{
	NewTicketDescription = 0,
	Resolve = 1,
	Note = 2,
	SetDueDate = 3,
	MoveToService = 4,
	AssignToSolver = 5,
	SendMessage = 6,
	Reopen = 7
}
