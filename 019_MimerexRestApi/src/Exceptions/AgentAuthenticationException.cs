/*
 * Exception type for agent authentication failures, with or without a message.
 */
namespace Mimerex.RestApi.Exceptions
{
    public class AgentAuthenticationException : Exception
    {
        public AgentAuthenticationException()
        {
        }

        public AgentAuthenticationException(string message) : base(message)
        {
        }
    }
}
