/*
 * Names which stored prompt a chat request uses, with explicit values starting at 1.
 */
namespace Mimerex.API.AI.Model;

public enum ChatPrompt
{
    TicketSummary = 1,
    TicketKeywords = 2,
    TicketSolutionProposal = 3,
    TicketDescription = 4,
    Chatbot = 5,
}
