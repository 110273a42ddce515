using System.Runtime.CompilerServices;
using NLog;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// The bare <c>Log.Trace()</c> the repositories and services write at the start of a method:
    /// it traces the calling member's name.
    /// </summary>
    internal static class LoggerExtensions
    {
        public static void Trace(this ILogger logger, [CallerMemberName] string memberName = "")
        {
            logger.Trace("{MemberName}", memberName);
        }
    }
}
