/*
 * Finds the class code that the map assigns to a given managed device type and returns it as an
 * int. It scans the keys in the dictionary's enumeration order, returns the first match, and
 * returns null when no key maps to the type.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Model;
using Microsoft.Extensions.Logging;
using Mimerex.API.AM.Model.Kind;

namespace Mimerex.Service.Services.Implementation
{
    internal class ManagedDeviceService : ServiceBase, IManagedDeviceService
    {
        public ManagedDeviceService(ILogger<ManagedDeviceService> logger) : base(logger) { }

        public int? GetFirstClassIdForDeviceType(Dictionary<tblClass.ClassCode, ManagedDeviceType> classMap, ManagedDeviceType type)
        {
            logger.LogTrace("{DeviceType}", type);
            foreach (var classId in classMap.Keys)
            {
                if (classMap[classId] == type)
                {
                    return (int)classId;
                }
            }

            return null;
        }
    }
}
