/*
 * Base of the services, giving each a logger named after its concrete class.
 */
using NLog;
using Mimerex.API.Utils;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    public abstract class ServiceBase
    {
        protected readonly ILogger Log;

        protected ServiceBase()
        {
            Log = LogUtils.GetLoggerForClass(GetType());
        }
    }
}
