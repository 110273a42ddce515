/*
 * Handler for WMI classes that are not kept: Store writes nothing and returns 0 instead of a
 * stored id.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

using NLog;

namespace Mimerex.API.AM.Model.Detection.WmiClasses
{
    class IgnoredWmiClass : WmiClassBase
    {
        public override long Store(string wmiClassName, object objectNode, int detectId, IDetectionRepository detectionRepository, ILogger logger)
        {
            return 0;
        }
    }
}
