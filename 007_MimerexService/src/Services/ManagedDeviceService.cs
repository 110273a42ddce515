/*
 * Looks up class ids for managed device types in a caller-supplied map from class codes to device
 * types.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Hangfire;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using System.Collections.Generic;
using System.Net.Http;

namespace Mimerex.Service.Services;

internal class ManagedDeviceService : ServiceBase, IManagedDeviceService
{

    public ManagedDeviceService(
        ILogger<ManagedDeviceService> logger) : base(logger)
    {

    }

    #region Public methods

    public int? GetFirstClassIdForDeviceType(Dictionary<tblClass.ClassCode, ManagedDeviceType> classMap, ManagedDeviceType type)
    {
        logger.LogTrace("{DeviceType}", type);

        // Scans in dictionary enumeration order and returns the first key whose value equals type,
        // cast to int. For example, with {X → Phone, Y → Tablet} and Tablet the result is (int)Y.
        // No match, including an empty map, returns null.
        foreach (tblClass.ClassCode classCode in classMap.Keys)
        {
            if (classMap[classCode] == type)
            {
                return (int)classCode;
            }
        }
        return null;
    }

    #endregion Public methods
}
