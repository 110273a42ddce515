/*
 * Tracks Intune devices matched to inventory nodes during an import and decides which nodes have
 * duplicates. The caller owns the map from node id to collision info and passes it to every
 * method, so the service itself keeps no state. AddImportedInfo fills the map device by device.
 * ShouldLogCollision and GetCollisionLog build log rows for positive node ids that hold two or
 * more devices. GetCollidingRecords also looks inside the key 0 entry, finding devices that share
 * a serial number, a device name or an IMEI. GetNodesToUnsetCollisionFlag finds nodes whose
 * earlier collision is now down to one device.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimerex.Service.Services
{
    internal class ImportCollisionCheckerService : ServiceBase, IImportCollisionCheckerService
    {
        public ImportCollisionCheckerService(ILogger<ImportCollisionCheckerService> logger) : base(logger)
        {

        }

        /// <summary>
        /// The first call for a node creates its entry. Only that call can set PresentBeforeImport,
        /// and only when the flag is not null; later calls for the same node ignore the flag and
        /// just append the device.
        /// </summary>
        public void AddImportedInfo(int nodeId, ManagedDeviceModel managedDevice, IDictionary<int, CollisionInfoModel> matchMap, bool? errorSetBeforeImport = null)
        {
            logger.LogTrace("{NodeId} {ErrorSetBeforeImport}", nodeId, errorSetBeforeImport);
            var nodeNotExists = !matchMap.ContainsKey(nodeId);
            if (nodeNotExists)
                matchMap.Add(nodeId, new CollisionInfoModel());

            var collisionInfo = matchMap[nodeId];
            if (errorSetBeforeImport is not null && nodeNotExists)
                collisionInfo.PresentBeforeImport = errorSetBeforeImport.Value;

            collisionInfo.CollidingObjects.Add(managedDevice);
        }

        public bool ShouldLogCollision(int nodeId, IDictionary<int, CollisionInfoModel> matchMap)
        {
            logger.LogTrace("{NodeId}", nodeId);
            // A log is wanted only for a positive node with at least two devices that was not
            // already flagged before the import, so collisions that are already known are not
            // logged again.
            return nodeId > 0 && HasCollision(nodeId, matchMap) && !HadCollisionBeforeImportStarted(nodeId, matchMap);
        }

        private bool HasCollision(int nodeId, IDictionary<int, CollisionInfoModel> matchMap)
        {
            matchMap.TryGetValue(nodeId, out var collisionInfo);
            // An absent node counts as no collision.
            return collisionInfo is null ? false : collisionInfo.CollidingObjects.Count >= 2;
        }

        private bool HadCollisionBeforeImportStarted(int nodeId, IDictionary<int, CollisionInfoModel> matchMap)
        {
            matchMap.TryGetValue(nodeId, out var collisionInfo);
            return collisionInfo?.PresentBeforeImport ?? false;
        }

        public tblLog GetCollisionLog(int nodeId, int personId, IDictionary<int, CollisionInfoModel> matchMap)
        {
            logger.LogTrace("{NodeId} {PersonId}", nodeId, personId);
            var collisionLog = new tblLog
            {
                lintNodeId = nodeId,
                liLogPersonId = personId,
                dteLog = DateTime.UtcNow,
                txtLog = GetCollisionLogMessage(nodeId, matchMap)
            };

            return collisionLog;
        }

        public Dictionary<int, CollisionInfoModel> GetCollidingRecords(IDictionary<int, CollisionInfoModel> matchMap)
        {
            logger.LogTrace("");
            // Positive keys with two or more devices are kept here. Key 0 and negative keys are
            // excluded, so the key 0 entry added later cannot clash.
            var collisionRecords = matchMap.Where(it => it.Key > 0 && it.Value.CollidingObjects.Count >= 2).ToDictionary();

            if (!matchMap.ContainsKey(0))
                return collisionRecords;

            // Computers with a non-empty serial are grouped by serial, and only groups of more
            // than one are kept. With serials A, A and B, the two A devices are returned.
            var matchedSerialNumbers = matchMap[0].CollidingObjects
                .Where(o => o.DeviceType == ManagedDeviceType.Computer && !String.IsNullOrEmpty(o.SerialNumber))
                .GroupBy(o => o.SerialNumber)
                .Where(gr => gr.Count() > 1)
                .SelectMany(gr => gr);

            var matchedDeviceNames = matchMap[0].CollidingObjects
                .Where(o => o.DeviceType == ManagedDeviceType.Computer && !String.IsNullOrEmpty(o.DeviceName))
                .GroupBy(o => o.DeviceName)
                .Where(gr => gr.Count() > 1)
                .SelectMany(gr => gr);

            // Phones are matched on IMEI instead of serial or name.
            var matchedImei = matchMap[0].CollidingObjects
                .Where(d => d.DeviceType == ManagedDeviceType.MobilePhone && !String.IsNullOrEmpty(d.Imei))
                .GroupBy(d => d.Imei)
                .Where(d => d.Count() > 1)
                .SelectMany(d => d);

            // A device can appear in more than one group, for example when both its serial and its
            // name repeat. DistinctBy on Id leaves one entry per device.
            var collisionMap = matchedSerialNumbers.Union(matchedDeviceNames).Union(matchedImei).DistinctBy(d => d.Id).ToList();            
            // When key 0 exists, its entry is always replaced by the filtered list, even if that
            // list is empty, with PresentBeforeImport set to false.
            return collisionRecords.Concat(new Dictionary<int, CollisionInfoModel> { { 0, new CollisionInfoModel { PresentBeforeImport = false, CollidingObjects = collisionMap } } }).ToDictionary();
        }

        public IEnumerable<int> GetNodesToUnsetCollisionFlag(IDictionary<int, CollisionInfoModel> matchMap)
        {
            logger.LogTrace("");
            // The result is evaluated lazily over the caller's map, so changes made to the map
            // before enumeration show up in the result.
            return matchMap.Where(it => it.Key > 0 && it.Value.CollidingObjects.Count == 1 && it.Value.PresentBeforeImport).Select(it => it.Key);
        }

        /// <summary>
        /// nodeId must already be a key in the map. At most three ids are listed: with five
        /// colliding devices, the first three are joined by ", " and followed by "...".
        /// </summary>
        private string GetCollisionLogMessage(int nodeId, IDictionary<int, CollisionInfoModel> matchMap)
        {
            const int delimitedEntriesCount = 3;
            var builder = new StringBuilder();
            builder.Append("Duplicate devices were found during import. Intune device IDs: ");

            var collidingDevicesIds = matchMap[nodeId].CollidingObjects.Select(o => o.Id).ToList();
            var suffix = "";

            if (collidingDevicesIds.Count > delimitedEntriesCount)
                suffix = "...";

            var deviceIdsStr = String.Join(", ", collidingDevicesIds.Take(delimitedEntriesCount));
            builder.Append($"{deviceIdsStr}{suffix}");
            return builder.ToString();
        }
    }
}
