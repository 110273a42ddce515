using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;
using System.Collections.Generic;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for operations related to managed devices.
    /// </summary>
    /// <remarks>
    /// Provides methods to determines the device class for a specific device type.
    /// </remarks>
    internal interface IManagedDeviceService
    {
        /// <summary>
        /// Returns the first class mapped to type in classMap, or null when there is none.
        /// </summary>
        int? GetFirstClassIdForDeviceType(Dictionary<tblClass.ClassCode, ManagedDeviceType> classMap, ManagedDeviceType type);
    }
}
