/*
 * Card kinds are numbered from 1, so the default value zero matches no member.
 */
namespace Mimerex.API.SD.Model;

public enum CardType
{
	TicketNotification = 1,
	SummaryNotification = 2,
	CustomNotification = 3,
	TicketMentionNotification = 4
}
