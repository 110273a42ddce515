/*
 * Groups imported managed devices by the node id each was matched to and reports which nodes ended
 * up with two or more devices. Callers feed every pairing through AddImportedInfo, then query the
 * shared MatchMap through HasCollision, ShouldLogCollision, GetCollidingRecords and
 * GetNodesToUnsetCollisionFlag. Key 0 is treated apart: computers in it sharing a serial number or
 * device name, and mobiles sharing an IMEI, are reported together as identity collisions. A node's
 * before-import flag is fixed by its first add, and it decides both whether a collision is logged
 * and whether a flag is cleared.
 */
using System.Text;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Models.Intune;

/// <summary>
///     Helper class for detecting name, id and imei collisions in intune sync.
/// </summary>
internal class ImportCollisionChecker
{
    /// <summary>
    /// Each entry holds the flag captured on that node's first add and every device appended for
    /// it.
    /// </summary>
    private Dictionary<int, CollisionInfo> MatchMap { get; set; } = [];

    /// <param name="errorSetBeforeImport">Error flag is required only for first occurance of nodeId, rest is ignored</param>
    public void AddImportedInfo(int nodeId, ManagedDevice managedDevice, bool? errorSetBeforeImport = null)
    {
	    // Checked before the insert so the flag is applied only by the call that creates the
	    // entry; adds for node 5 with true and then false leave PresentBeforeImport true.
	    bool addedNew = !MatchMap.ContainsKey(nodeId);
	    
	    if (!MatchMap.ContainsKey(nodeId))
        {
	        MatchMap.Add(nodeId, new CollisionInfo());
        }

        var info = MatchMap[nodeId];

        if (errorSetBeforeImport.HasValue && addedNew)
        {
            info.PresentBeforeImport = errorSetBeforeImport.Value;
        }

        // Devices are appended without deduplication, so adding the same device twice to one node
        // counts as a collision.
        info.CollidingObjects.Add(managedDevice);
    }

    public bool ShouldLogCollision(int nodeId)
	{
		// Zero and negative ids are never logged, and a node already flagged before the import is
		// skipped, so only new collisions produce a log.
		return nodeId > 0 && HasCollision(nodeId) && !HadCollisionBeforeImportStarted(nodeId);
	}
	
	public bool HasCollision(int nodeId)
    {
        // An unknown node id leaves matched null and counts as no collision.
        MatchMap.TryGetValue(nodeId, out var matched);

        if (matched == null)
        {
            return false;
        }

        return matched.CollidingObjects.Count >= 2;
    }

    public bool HadCollisionBeforeImportStarted(int nodeId)
    {
        MatchMap.TryGetValue(nodeId, out var matched);
        return matched?.PresentBeforeImport ?? false;
    }

	/// <summary>
	/// The message lookup indexes MatchMap directly, so a node id that was never added throws
	/// KeyNotFoundException.
	/// </summary>
	public tblLog GetCollisionLog(int nodeId, int personId)
	{
		var log = new tblLog
		{
			lintNodeId = nodeId,
			liLogPersonId = personId,
			dteLog = DateTime.UtcNow,
			txtLog = GetCollisionLogMessage(nodeId)
		};
		return log;
	}
	
	/// <summary>
	///		Returns grouped records by nodeId. Identity collisions are under nodeId 0. <br/>
	///		Example expected output:
	///		{
	///			1: { PresentBeforeImport: true,  CollidingDevices:[ List<ManagedDevice> ] },
	///			5: { PresentBeforeImport: false, CollidingDevices:[ List<ManagedDevice> ] },
	///			0: { PresentBeforeImport: false, CollidingDevices:[ List<ManagedDevice> ] },
	///			3: { PresentBeforeImport: true,  CollidingDevices:[ List<ManagedDevice> ] },
	///		}
	/// </summary>
	public Dictionary<int, CollisionInfo> GetCollidingRecords()
    {
        // Positive node ids with two or more devices are kept with their before-import flag.
        var collidingRecords = MatchMap
            .Where(it => it.Key > 0 && it.Value.CollidingObjects.Count >= 2)
            .ToDictionary();
	    
        // Without a key 0 entry there are no identity candidates to group.
        if (!MatchMap.ContainsKey(0))
        {
	        return collidingRecords;
        }
        
        // identity fields

        var devicesWithSameSerialNumber = MatchMap[0].CollidingObjects
            .Where(o => o.DeviceType == Mimerex.API.AM.Model.ManagedDeviceType.Computer && !string.IsNullOrEmpty(o.SerialNumber))
            .GroupBy(o => o.SerialNumber)
            .Where(gr => gr.Count() > 1)
            .SelectMany(gr => gr);
        
        // Only computers with a non-empty name take part, and each group of two or more same-named
        // devices contributes all its members.
        var devicesWithSameDeviceName = MatchMap[0].CollidingObjects
            .Where(o => o.DeviceType == Mimerex.API.AM.Model.ManagedDeviceType.Computer && !string.IsNullOrEmpty(o.DeviceName))
            .GroupBy(o => o.DeviceName)
            .Where(gr => gr.Count() > 1)
            .SelectMany(gr => gr);

        // Mobiles are compared only by IMEI; computers are compared by serial number and device
        // name.
        var devicesWithSameImei =
            MatchMap[0].CollidingObjects.Where(d => d.DeviceType == Mimerex.API.AM.Model.ManagedDeviceType.Mobile)
                .Where(d => !string.IsNullOrEmpty(d.Imei)).GroupBy(d => d.Imei)
                .Where(d => d.Count() > 1).SelectMany(d => d);
		
        // A device found by several rules is kept once by Id; two computers sharing both serial
        // and name yield two entries, not four.
        var identityMatches = devicesWithSameSerialNumber
	        .Union(devicesWithSameDeviceName)
	        .Union(devicesWithSameImei)
	        .DistinctBy(d => d.Id)
	        .ToList();

        // When key 0 exists its entry is returned even with an empty list, and its flag is always
        // false.
        return collidingRecords.Concat([new KeyValuePair<int, CollisionInfo>(0, new CollisionInfo {
	        PresentBeforeImport = false,
	        CollidingObjects = identityMatches
        })]).ToDictionary();
    }

    /// <summary>
    ///		Return list of nodeId's, whre collision flag should be removed (no longer colliding).
    /// </summary>
    public IEnumerable<int> GetNodesToUnsetCollisionFlag()
    {
        // A node flagged before import that now has exactly one device no longer collides.
        return MatchMap.Where(it => it.Key > 0 && it.Value.CollidingObjects.Count == 1 && it.Value.PresentBeforeImport)
                       .Select(it => it.Key);
    }

	private string GetCollisionLogMessage(int nodeId)
	{
		var stringBuilder = new StringBuilder();
		stringBuilder.Append("Duplicate devices were found during import. Intune device IDs: ");

		var collidingDeviceIds = MatchMap[nodeId].CollidingObjects.Select(o => o.Id).ToList();

		var maybeThreeDots = "";
		// Five ids give the first three joined by commas followed by "..."; three or fewer are
		// listed in full.
		if (collidingDeviceIds.Count > 3)
		{
			maybeThreeDots = "...";
		}

		var firstThreeIntuneDeviceIds = string.Join(", ", collidingDeviceIds.Take(3));

		stringBuilder.Append($"{firstThreeIntuneDeviceIds}{maybeThreeDots}");
		
		return stringBuilder.ToString();
	}

    public class CollisionInfo
    {
        public bool PresentBeforeImport { get; set; } = false;
        public List<ManagedDevice> CollidingObjects { get; set; } = [];
    }
}
