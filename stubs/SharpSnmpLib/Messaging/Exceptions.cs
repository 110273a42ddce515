// Stand-in for Lextm.SharpSnmpLib (not served here): the errors an SNMP request ends with.
namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>No answer came from the agent within the timeout.</summary>
    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    /// <summary>The agent answered with a non-zero error status.</summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message, ISnmpPdu pdu) : base(message)
        {
            Pdu = pdu;
        }

        public ISnmpPdu Pdu { get; }
    }
}
