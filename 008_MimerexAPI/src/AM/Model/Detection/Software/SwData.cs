/*
 * Collects one software detection's OS version info, registry values and folders, and writes them
 * to the repository through Store. The data is loaded either from an XML archive through
 * LoadFromXml or from a JSON scan model through LoadFromJson. Store handles the registry first and
 * then the files. Both steps group their items by CsvSignature, look up existing rows by hash,
 * store only groups with no matching row, and then link every grouped item to the detection id.
 * Registry values are folded into RegistryEntity objects by path, and the remaining values go into
 * a DetRegValues instance from which an OS entry is derived. The cancellation token given to the
 * constructor is checked between items while loading and storing.
 */
using Mimerex.API.AM.Repository.Interfaces;
using System.Text.Json;


namespace Mimerex.API.AM.Model.Detection.Software;

internal class SwData(CancellationToken cancellationToken)
{
    public const string REGSTR_PATH_SETUP = @"Software\Microsoft\Windows\CurrentVersion";

    public OsVersionInfo? osVersionInfo { get; private set; }

    /// <summary>
    /// Raw registry values in load order. StoreRegistry groups only consecutive values with the
    /// same path, so this order decides how entities are formed.
    /// </summary>
    private readonly List<DetectionRegValue> regValueList = [];

    /// <summary>
    /// Folders whose Files StoreFiles groups into fileMap.
    /// </summary>
    private readonly List<DetectionFolder> folderList = [];
    /// <summary>
    /// Registry entities keyed by CsvSignature. All entities under one key share one stored
    /// uninstall row and each gets its own detection link.
    /// </summary>
    private readonly Dictionary<string, List<RegistryEntity>> registryMap = [];
    /// <summary>
    /// Files keyed by CsvSignature. All files under one key share one stored file row.
    /// </summary>
    private readonly Dictionary<string, List<DetectionFile>> fileMap = [];
    /// <summary>
    /// Values that are not pure uninstall data, set by path and name. InsertOsInfo reads the OS
    /// entry from them, and StoreRegistryData stores them at the end.
    /// </summary>
    private readonly DetRegValues regValues = new();

    private readonly CancellationToken cancellationToken = cancellationToken;

    /// <summary>
    /// Reads objects from the archive one at a time until the None marker, which is the only way it
    /// returns, so the result is true whenever it returns. A later OS version object replaces an
    /// earlier one, and an unknown type throws with its value in hex.
    /// </summary>
    public bool LoadFromXml(System.Xml.XmlNode dataXmlNode)
    {
        using var dataArch = new DetectionArchive(dataXmlNode);
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var objType = dataArch.ReadObjectType();
            switch (objType)
            {
                case DetectionArchive.ObjectType.None: return true;
                case DetectionArchive.ObjectType.OsVersionInfo: osVersionInfo = new OsVersionInfo(dataArch, false); break;
                case DetectionArchive.ObjectType.OsVersionInfoEx: osVersionInfo = new OsVersionInfo(dataArch, true); break;
                case DetectionArchive.ObjectType.RegValue: regValueList.Add(new DetectionRegValue(dataArch)); break;
                case DetectionArchive.ObjectType.Folder: folderList.Add(new DetectionFolder(dataArch)); break;
                default: throw new InvalidOperationException($"Unknown object type: 0x{(int)objType:X}");
            }
        }
    }

    /// <summary>
    /// Fills the same lists as LoadFromXml. Each registry object may expand into several values
    /// through ScanJsonHelper, and each file object becomes one folder.
    /// </summary>
    public void LoadFromJson(ScanJsonModel jsonModel)
    {
        cancellationToken.ThrowIfCancellationRequested();

        osVersionInfo = jsonModel.OsVersionInfo;

        if (osVersionInfo != null)
        {
            // OS data from JSON is marked as the extended structure, whatever the flag held
            // before.
            osVersionInfo.IsExtendedStructure = true;
        }

        foreach (var registryObj in jsonModel.SwRegistryData)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var registryValues = ScanJsonHelper.ExtractRegistryValues(registryObj);
            foreach (var registryValue in registryValues)
            {
                var detectionRegValue = new DetectionRegValue(registryValue);
                regValueList.Add(detectionRegValue);
            }
        }

        // Process file system data
        foreach (var fileObj in jsonModel.SwFilesData)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Create DetectionFolder from the nested folder structure
            var detectionFolder = new DetectionFolder(fileObj);
            folderList.Add(detectionFolder);
        }
    }


    /// <summary>
    /// Registry data, including OS version info and the derived OS entry, is stored before files.
    /// </summary>
    internal void Store(int detectId, IDetectionRepository detectionRepository)
    {
        StoreRegistry(detectId, detectionRepository);
        StoreFiles(detectId, detectionRepository);
    }

    /// <summary>
    /// Example: two files with the same CsvSignature in different folders end up in one list, so
    /// they share one stored file row and get two detection links.
    /// </summary>
    private void StoreFiles(int detectId, IDetectionRepository detectionRepository)
    {
        foreach (var folder in folderList)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (folder.Files != null)
            {
                foreach (var file in folder.Files)
                {
                    if (!fileMap.ContainsKey(file.CsvSignature))
                    {
                        fileMap[file.CsvSignature] = [];
                    }

                    fileMap[file.CsvSignature].Add(file);
                }
            }
        }

        // With no files there is nothing to look up or store.
        if (!fileMap.Any())
        {
            return;
        }

        StoreFilesData(detectId, detectionRepository);
    }

    private void StoreFilesData(int detectId, IDetectionRepository detectionRepository)
    {
        var fileMapIds = new Dictionary<string, long>();

        // Only the first file of each group is sent. A returned row is reused only when its
        // signature is in the map and its hash equals that first file's hash.
        var hashCheck = detectionRepository.GetFileEntitiesByHashes([.. fileMap.Values.Select(x => x.First().Hash)]);
        foreach (var item in hashCheck)
        {
            if (fileMap.ContainsKey(item.CsvSignature) && fileMap[item.CsvSignature].First().IsHashEqual(item.Hash))
            {
                fileMapIds[item.CsvSignature] = item.Id;
            }
        }

        foreach (var fileKey in fileMap.Keys)
        {
            cancellationToken.ThrowIfCancellationRequested(); // Check for cancellation
            var regFile = fileMap[fileKey].First();
            if (!fileMapIds.ContainsKey(fileKey))
            {
                // With no reusable row, the first file of the group is stored and its new id
                // serves the whole group.
                fileMapIds[fileKey] = regFile.StoreFile(detectionRepository);
            }

            long fileId = fileMapIds[fileKey];
            foreach (var file in fileMap[fileKey])
            {
                file.StoreDetFile(fileId, detectId, detectionRepository);
            }
        }
    }

    /// <summary>
    /// Walks regValueList once, building one RegistryEntity per run of consecutive values whose
    /// paths are equal ignoring case. For example, paths A, a, B, A give three entities: A with two
    /// values, B, and A with one. An entity takes the Type of the first value in its run. A
    /// finished entity enters registryMap only if it holds values and passes
    /// IsUninstallTypeOrLocalMachineTypeAndNtCurrentVerPath.
    /// </summary>
    private void StoreRegistry(int detectId, IDetectionRepository detectionRepository)
    {
        if (osVersionInfo != null)        
        {
            osVersionInfo.Store(detectId, detectionRepository);            
        }

        RegistryEntity? regUninstall = null;

        foreach (var regValue in regValueList)
        {
            cancellationToken.ThrowIfCancellationRequested(); // Check for cancellation

            if (regUninstall == null)
            {
                regUninstall = new RegistryEntity(regValue.Path, regValue.Type);
            }

            if (regValue.Path.ToLower() != regUninstall.Path.ToLower())
            {
                if (regUninstall.ContainsAnyValue && regUninstall.IsUninstallTypeOrLocalMachineTypeAndNtCurrentVerPath)
                {
                    if (!registryMap.ContainsKey(regUninstall.CsvSignature))
                    {
                        registryMap[regUninstall.CsvSignature] = [];
                    }

                    registryMap[regUninstall.CsvSignature].Add(regUninstall);
                }
                regUninstall = new RegistryEntity(regValue.Path, regValue.Type);
            }

            // Uninstall values go only into the entity. Values of a LocalMachine NT current
            // version path go into both the entity and regValues, and all others go only into
            // regValues.
            if (regUninstall.Type == DetectionRegValue.KeyType.Uninstall)
            {
                regUninstall.SetValue(regValue.Name, regValue.Value);
            }
            else if (regUninstall.IsLocalMachineTypeAndNtCurrentVerPath)
            {
                regUninstall.SetValue(regValue.Name, regValue.Value);
                regValues.Set(regUninstall.Path, regValue.Name, regValue.Value);
            }
            else
            {
                regValues.Set(regUninstall.Path, regValue.Name, regValue.Value);
            }
        }

        // Flushes the last run, since the loop flushes only when a path changes.
        if (regUninstall != null && regUninstall.ContainsAnyValue && regUninstall.IsUninstallTypeOrLocalMachineTypeAndNtCurrentVerPath)
        {
            if (!registryMap.ContainsKey(regUninstall.CsvSignature))
            {
                registryMap[regUninstall.CsvSignature] = [];
            }

            registryMap[regUninstall.CsvSignature].Add(regUninstall);
        }

        // Must follow the loop, because OsInfo is built from the regValues the loop fills.
        InsertOsInfo();

        // With an empty map, StoreRegistryData, including its regValues.Store call, does not run.
        if (registryMap.Count == 0)
        {
            return;
        }

        StoreRegistryData(detectId, detectionRepository);
    }

    private void StoreRegistryData(int detectId, IDetectionRepository detectionRepository)
    {
        var regUninstallIds = new Dictionary<string, long>();

        // Uses the same reuse rule as StoreFilesData: first entity's hash per group, with
        // signature and hash both matching.
        var hashCheck = detectionRepository.GetRegUninstallEntitiesByHashes([.. registryMap.Values.Select(x => x.First().Hash)]);
        foreach (var item in hashCheck)
        {
            if (registryMap.ContainsKey(item.CsvSignature) && registryMap[item.CsvSignature].First().IsHashEqual(item.Hash))
            {
                regUninstallIds[item.CsvSignature] = item.Id;
            }
        }

        foreach (var regKey in registryMap.Keys)
        {
            cancellationToken.ThrowIfCancellationRequested(); // Check for cancellation
            var regReginstall = registryMap[regKey].First();
            // A group whose first entity is a Visual Studio system component gets neither an
            // uninstall row nor detection links.
            if (!regReginstall.IsVisualStudioSystemComponentRegistry())
            {
                if (!regUninstallIds.ContainsKey(regKey))
                {
                    var id = regReginstall.StoreRegUninstall(detectionRepository);
                    regUninstallIds[regReginstall.CsvSignature] = id;
                }

                long uninstallId = regUninstallIds[regReginstall.CsvSignature];
                foreach (var regUninstall in registryMap[regKey])
                {
                    regUninstall.StoreDetRegUninstall(uninstallId, detectId, detectionRepository);
                }
            }
        }

        regValues.Store(detectId, detectionRepository);
    }

    /// <summary>
    /// When OsInfo reports itself valid, adds a LocalMachine entity for the OS, built from values
    /// OsInfo reads out of regValues, under lowercase value names. It is merged into registryMap
    /// like any other entity.
    /// </summary>
    private void InsertOsInfo()
    {
        var osInfo = new OsInfo(regValues);
        if (osInfo.IsValid)
        {
            var regUninstall = new RegistryEntity(osInfo.RegPath, DetectionRegValue.KeyType.LocalMachine);
            regUninstall.SetValue("displayname", osInfo.ProductName);
            regUninstall.SetValue("displayversion", osInfo.CurrentVersion);
            regUninstall.SetValue("productid", osInfo.ProductId);
            regUninstall.SetValue("digitalproductid", osInfo.DigitalProductId);

            if (!registryMap.ContainsKey(regUninstall.CsvSignature))
            {
                registryMap[regUninstall.CsvSignature] = [];
            }

            registryMap[regUninstall.CsvSignature].Add(regUninstall);
        }
    }

    /// <summary>
    /// Applies a stored detection to install history only when the repository reports software
    /// changes and this is the computer's last software detection. License auto assign and release
    /// follow only if an auto-assign license exists. When changes exist but the detection is not
    /// the last one, nothing is logged, and the updated date is set in every case.
    /// </summary>
    public static void UpdateRegistry(IDetectionRepository detectionRepository, ILicenseRepository licenseRepository, Common.Model.Database.tblDetect detect, int personId)
    {
        if (detectionRepository.ExistsAnySwChangesTreeVsDetect(detect.intDetectId))
        {
            if (detectionRepository.IsLastSwDetect(detect.intDetectId, detect.lintComputerNodeId)) // may be not last one
            {
                detectionRepository.UpdateInstHist_InsertUninstall(detect.intDetectId);
                detectionRepository.UpdateInstHist_Update(detect.intDetectId);
                DetectLog.Add(detectionRepository, Common.Model.Database.tString.Id.DetectSwUpdatedByDetect, detect, personId);

                if (licenseRepository.AutoAssignLicenseExists())
                {
                    License.AutoAssign(detect.lintComputerNodeId);
                    License.AutoRelease(detect.lintComputerNodeId);
                }
            }
        }
        else
        {
            DetectLog.Add(detectionRepository, Common.Model.Database.tString.Id.DetectSwNothingChange, detect, personId);
        }

        detectionRepository.SetDetectUpdatedDateToActualDate(detect.intDetectId);
    }
}
