/*
 * Gives each derived action service a logger created for its actual runtime type, not for this
 * base class.
 */
namespace Mimerex.API.Common.Service
{
    using NLog;


    using Mimerex.API.Utils;

    internal abstract class ActionServiceBase
    {
        protected readonly ILogger Log;

        protected ActionServiceBase()
        {
            Log = LogUtils.GetLoggerForClass(this.GetType());
        }
    }
}
