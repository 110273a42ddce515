/*
 * Internal data access for the Intune import: finding and creating device nodes, the imported
 * objects folder, template properties, generated properties, old settings, conflict flags, system
 * property kinds and blacklisted WBEM values. All but one member are synchronous.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
  internal interface IIntuneRepository
  {
    MimerexDeviceModel GetDeviceNodeByIntuneDeviceId(string intuneDeviceId);
    /// <summary>
    /// isBiosSNInSourceEmpty is optional and defaults to false; onlyInComputers must always be
    /// given.
    /// </summary>
    MimerexDeviceModel GetDeviceNodeWithoutSNValueByAnotherProperty(int keyPropKindCode, string keyPropValue, bool onlyInComputers, bool isBiosSNInSourceEmpty = false);
    /// <summary>
    /// Unlike CreateObjectByClass, this one also takes a hostname.
    /// </summary>
    MimerexDeviceModel CreateSimpleComputer(int classId, int parentNodeId, string hostname, int personId);
    int GetOrCreateImportedObjectsFolder();
    void AddMissingPropsToAmTemplateAndUnify(int classId, string kindCodes);
    MimerexDeviceModel CreateObjectByClass(int classId, int importedObjectsNodeFolderNodeId, int personId);
    int GetActualComputerCount();
    bool HaveDeviceHwDetectionInAm(int nodeId);
    void ClearScannerPropertyLockoutTable();
    IEnumerable<MimerexDeviceModel> GetDevicesWithoutIntuneLastCheckInValue();
    /// <summary>
    /// Updates generated properties in the detection
    /// </summary>
    /// <returns>Returns <code>true</code> if the detection value was not empty</returns>
    bool UpdateGeneratedPropertyWithEmptyValue(int nodeId, SequenceKindModel sequenceKind, int personId);
    IEnumerable<SequenceKindModel> GetGeneratedProperties(int nodeId);
    /// <summary>
    /// The explicit public modifier changes nothing, since interface members are public by default.
    /// </summary>
    public string GetOldSettings();
    public void DeleteOldSettings();

    /// <summary>
    /// The only asynchronous member, matching computers by serial numbers or hostnames in one call.
    /// </summary>
    Task<IEnumerable<ComputerInfo>> GetAmComputersBySnOrHostnameAsync(IEnumerable<string> serialNumbers, IEnumerable<string> hostnames, CancellationToken cancellationToken);
    IEnumerable<ManagedDeviceModel> GetExistingAmDevices();
    /// <summary>
    /// scanOnlyWindows defaults to true, so callers wanting other platforms must pass false.
    /// </summary>
    IEnumerable<ManagedDeviceModel> GetDevicesSuitableForSoftwareDetection(bool scanOnlyWindows = true);
    IEnumerable<ObjectTypeInfoModel> GetAllObjectTypeInfos();
    void SetImportConflict(int nodeId, bool hasConflict);
    IEnumerable<tblKind> GetAllSystemPropertyKindsInfo();
    IEnumerable<string> GetBlacklistedValuesForWbemProp(string name, string className);
  }
}
