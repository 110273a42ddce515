/*
 * Exception for agent scan processing that carries a Type category and the name of the throwing
 * member. The compiler fills in that name through CallerMemberName.
 */
using System.Runtime.CompilerServices;

namespace Mimerex.RestApi.Exceptions
{
    /// <summary>
    /// Base exception for agent scan process exceptions.
    /// </summary>

    public class AgentScanException : Exception
    {
        /// <summary>
        /// Type of particular exceptions.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// As the first member, Unknown is the enum's default value.
            /// </summary>
            Unknown,
            ComputerNotFound,
            MoreComputersFound,
            ComputerHidden,
            ComputerNotCreated,
            NoPendingScan,
            EmptyContentBytes,
            AutoLoadFolderSettingsNotFound,
            ScanIdNotFound
        }

        /// <summary>
        /// When thrown from a method named ProcessAsync with type ComputerNotFound, the message
        /// reads "ComputerNotFound – method: ProcessAsync". The overload below also appends ",
        /// message: …".
        /// </summary>
        public AgentScanException(Type type, Exception inner, [CallerMemberName] string methodName = "") : base($"{type} – method: {methodName}", inner)
        {
            ExceptionType = type;
        }

        public AgentScanException(Type type, string message, [CallerMemberName] string methodName = "") : base($"{type} – method: {methodName}, message: {message}")
        {
            ExceptionType = type;
        }

        public Type ExceptionType { get; }
    }
}
