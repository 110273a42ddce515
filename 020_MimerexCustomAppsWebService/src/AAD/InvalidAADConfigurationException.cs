/*
 * Signals missing client or tenant ids, or a token from an unregistered tenant. It carries only a
 * message and an optional inner exception.
 */
namespace Mimerex.CustomApps.WebService.AAD;

[Serializable]
internal class InvalidAADConfigurationException : Exception
{
    public InvalidAADConfigurationException()
    {
    }

    public InvalidAADConfigurationException(string message) : base(message)
    {
    }

    public InvalidAADConfigurationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
