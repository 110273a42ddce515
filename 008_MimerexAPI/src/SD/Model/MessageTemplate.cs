/*
 * Nests template kinds as MessageTemplate.Type, numbered from 1, so zero names no kind.
 */
namespace Mimerex.API.SD.Model;

public static class MessageTemplate
{
	public enum Type
	{
		MessageForApprover = 1,
		MessageForRequester = 2
	}
}
