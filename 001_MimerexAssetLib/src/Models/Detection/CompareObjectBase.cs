/*
 * Reconciles objects stored in the asset tree with the matching records from one detection and
 * writes differences back, while subclasses supply the tables, the property map and the rules.
 * Compare pairs tree rows with WMI rows by their key properties and fills two maps. Update
 * consumes those maps to remove, update or add objects, raising flags that decide the Status it
 * returns. CompareAndUpdate drives the whole run: computer first, monitors only if the computer
 * still matches, then optional updates whose two statuses are merged into one log entry. Each
 * instance keeps its maps and flags, so it serves one Compare followed by one Update.
 */
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Repository;
using Mimerex.Context;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection
{
    using tblDetect = API.Common.Model.Database.tblDetect;
    using tblClass = API.Common.Model.Database.tblClass;

    internal abstract class CompareObjectBase
    {
        /// <summary>
        /// Filled from the detection record in the constructor; computerNodeId anchors the tree
        /// lookups in the subclasses.
        /// </summary>
        protected readonly int detectId;
        protected readonly int computerNodeId;
        protected readonly int personId;
        protected readonly IDetectionRepository detectionRepository;

        /// <summary>
        /// Set by RemoveObject, UpdateProperties and UpdateNewObjectProperties and read only at the
        /// end of Update; they are never reset, so they collect results over all objects.
        /// </summary>
        private bool someDifferencesIgnored;
        private bool someUpdated;
        private bool someNotUpdated;

        protected abstract List<CompareProperty> PropertyMap { get; }
        protected abstract tblClass.ClassCode ClassId { get; }
        /// <summary>
        /// Start as empty tables, so a subclass that loads no rows produces no matches.
        /// </summary>
        protected DataTable treeData = new DataTable();
        protected DataTable wmiData = new DataTable();

        /// <summary>
        /// True if objects can be added or removed in compare context.
        /// False if number of compared object instances can't change. 
        /// </summary>
        protected abstract bool CanBeObjectAddedOrRemoved { get; }
        /// <summary>
        /// Parent under which AddNewObject creates objects; null blocks creation.
        /// </summary>
        protected abstract int? ParentNodeId { get; }
        protected abstract bool TemplateContainsObjectClass { get; }
        /// <summary>
        /// Lets a subclass veto single property writes; treeObject is null when this is called for
        /// a newly created object.
        /// </summary>
        protected abstract bool ShouldUpdateProperty(CompareProperty prop, DataRow treeObject, DataRow wmiObject);

        /// <summary>
        /// CompareAndUpdate combines the computer and monitor statuses with the same precedence as
        /// Update. For example, SomeUpdated from one and SomeNotUpdated from the other gives
        /// SomeNotUpdated.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Declaration order matters: CompareAndUpdate keeps the later-declared of two statuses
            /// with &gt;, so SomeUpdated (2) against SomeDifferencesIgnored (4) gives 4 before its
            /// own adjustments.
            /// </summary>
            KeyComponentOk,
            NothingChanged,
            SomeUpdated,
            SomeNotUpdated,
            SomeDifferencesIgnored,
            SomeUpdatedAndSomeIgnored,
            KeyComponentChanged,
        }

        /// <summary>
        /// Maps each tree row index to its matched WMI row index, or to null when no WMI row
        /// matched and the tree object is a removal candidate.
        /// </summary>
        Dictionary<int, int?> existingDevices = new Dictionary<int, int?>();
        /// <summary>
        /// WMI row indexes that no tree row claimed; each one leads to an attempt to create an
        /// object.
        /// </summary>
        List<int> newWmiDevices = new List<int>();

        public CompareObjectBase(IDetectionRepository detectionRepository, tblDetect detect, int personId)
        {
            this.detectionRepository = detectionRepository;
            detectId = detect.intDetectId;
            computerNodeId = detect.lintComputerNodeId;
            this.personId = personId;
        }

        /// <summary>
        /// Compares tree objects with those in wmiTable.
        /// We take tree objects one by one. For each of them is compared 
        /// whether an object in wmiTable corresponds to that tree object.
        /// If yes, that wmi row is assigned to the tree object
        /// as its existing counterpart.
        /// </summary>
        /// <returns></returns>
        public bool Compare()
        {
            // Greedy first fit: each tree row takes the first unclaimed WMI row whose key
            // properties agree, and ContainsValue stops a WMI row from being claimed twice. With
            // tree rows 0 and 1, WMI rows 0, 1 and 2, tree row 0 matching only WMI row 1 and tree
            // row 1 matching none, the result is {0:1, 1:null} and new rows [0, 2].
            for (int tRow = 0; tRow < treeData.Rows.Count; tRow++)
            {
                for (int wRow = 0; wRow < wmiData.Rows.Count; wRow++)
                {
                    if (!existingDevices.ContainsValue(wRow) && CheckKeyProperties(tRow, wRow))
                    {
                        existingDevices[tRow] = wRow;
                        break;
                    }
                }

                if (!existingDevices.ContainsKey(tRow))
                {
                    existingDevices.Add(tRow, null); // this tree monitor will be removed
                }
            }

            for (int wRow = 0; wRow < wmiData.Rows.Count; wRow++)
            {
                if (!existingDevices.ContainsValue(wRow))
                {
                    newWmiDevices.Add(wRow); // this new wmi monitor will be added
                }
            }

            // No tree rows counts as success; otherwise at least one tree row must have a partner.
            // For the computer, which has exactly one tree row, false means that row matched no
            // WMI row.
            if (existingDevices.Count == 0)
            {
                return true;
            }

            return existingDevices.Values.Where(x => x != null).Any();
        }

        protected bool CheckKeyProperties(int treeRowIndex, int wmiRowIndex)
        {
            DataRow treeObject = treeData.Rows[treeRowIndex];
            DataRow wmiObject = wmiData.Rows[wmiRowIndex];
            // A missing or non-boolean IsDifferencesIgnored value counts as false.
            bool ignoreDifferences = treeObject["IsDifferencesIgnored"] as bool? ?? false;

            // With ignoreDifferences set, key mismatches are tolerated, so the tree row pairs with
            // the first unclaimed WMI row; with no key properties at all, every pair matches.
            foreach (CompareProperty prop in PropertyMap.Where(x => x.IsKey))
            {
                if (!prop.IsKeySameValue(treeObject, wmiObject) && !ignoreDifferences)
                {
                    return false;
                }
            }

            return true;
        }

        public Status Update()
        {
            // Both maps are empty when Compare has not run or found nothing on either side.
            if (!existingDevices.Any() && !newWmiDevices.Any())
            {
                return Status.NothingChanged;
            }

            // Unmatched tree rows go through RemoveObject and matched ones through
            // UpdateProperties; unclaimed WMI rows are added only after that.
            foreach (int treeRowIndex in existingDevices.Keys)
            {
                int? wmiMonitorRowIndex = existingDevices[treeRowIndex];
                if (wmiMonitorRowIndex == null)
                {
                    RemoveObject(treeRowIndex);
                }
                else
                {
                    UpdateProperties(treeRowIndex, wmiMonitorRowIndex.Value, personId);
                }
            }

            foreach (int wmiMonitorRowIndex in newWmiDevices)
            {
                // A null id means creation was not allowed; the WMI row is then dropped without
                // setting any flag, so it does not change the Status.
                int? newNodeId = AddNewObject();
                if (newNodeId != null)
                {
                    UpdateNewObjectProperties(newNodeId.Value, wmiMonitorRowIndex, personId);
                }
            }

            // Precedence: SomeNotUpdated wins over everything, then updated plus ignored, ignored
            // alone, updated alone, and finally NothingChanged.
            if (someNotUpdated)
            {
                return Status.SomeNotUpdated;
            }

            if (someUpdated && someDifferencesIgnored)
            {
                return Status.SomeUpdatedAndSomeIgnored;
            }
            else if (someDifferencesIgnored)
            {
                return Status.SomeDifferencesIgnored;
            }

            if (someUpdated)
            {
                return Status.SomeUpdated;
            }

            return Status.NothingChanged;
        }

        private void UpdateNewObjectProperties(int nodeId, int wmiRowIndex, int personId)
        {
            DataRow wmiObject = wmiData.Rows[wmiRowIndex];

            foreach (CompareProperty prop in PropertyMap)
            {
                // treeObject is passed as null because a new node has no compared tree row.
                if (ShouldUpdateProperty(prop, null, wmiObject))
                {
                    string normalizedWmiValue = prop.NormalizedWmiValue(wmiObject);

                    // After a successful Load, prop.TreeValue serves as the old value both in the
                    // write and in the log; a failed Load skips the property.
                    if (prop.Load(detectionRepository, nodeId))
                    {
                        // Unlike UpdateProperties, there is no IsSameValue check and no
                        // IsAutoUpdated or IsDifferencesIgnored flag, and addObjectIfNotExist is
                        // true.
                        if (prop.UpdateValue(detectionRepository, prop.TreeValue, normalizedWmiValue, personId, addObjectIfNotExist: true))
                        {
                            DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetUpdatedProperty, detectId, nodeId, personId, prop.PropertyName, prop.TreeValue, normalizedWmiValue);
                            someUpdated = true;
                        }
                    }
                }
            }
        }

        private int? AddNewObject()
        {
            // All three conditions must hold; for the computer the first is false, so this always
            // returns null there.
            if (CanBeObjectAddedOrRemoved && ParentNodeId != null && TemplateContainsObjectClass)
            {
                return detectionRepository.CreateNewObject((int)ClassId, ParentNodeId.Value, personId);
            }

            return null;
        }

        private void RemoveObject(int treeRowIndex)
        {
            DataRow treeObject = treeData.Rows[treeRowIndex];
            // A NodeId that is missing or not an int becomes 0 and aborts the whole update with an
            // exception.
            int nodeId = treeObject["NodeId"] as int? ?? 0;
            if (nodeId == 0)
            {
                throw new InvalidOperationException("Tree object NodeId==0");
            }

            bool autoUpdated = treeObject["IsAutoUpdated"] as bool? ?? false;
            bool ignoreDifferences = treeObject["IsDifferencesIgnored"] as bool? ?? false;

            // The ignore flag is checked before auto-update; a tree object with neither flag is
            // only logged and marks the run as not updated. Moving to the recycle bin writes no
            // detect log entry here.
            if (CanBeObjectAddedOrRemoved)
            {
                if (ignoreDifferences)
                {
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetLeaveObject, detectId, nodeId, personId);
                    someDifferencesIgnored = true;
                }
                else if (autoUpdated)
                {
                    detectionRepository.MoveObjectToRecycleBin(nodeId, personId);
                    someUpdated = true;
                }
                else
                {
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetObjectChanged, detectId, nodeId, personId);
                    someNotUpdated = true;
                }
            }
        }

        /// <summary>
        /// Updates property values that are different (and can be changed)
        /// </summary>
        /// <param name="treeRowIndex"></param>
        /// <param name="wmiRowIndex"></param>
        /// <param name="personId"></param>
        protected void UpdateProperties(int treeRowIndex, int wmiRowIndex, int personId)
        {
            DataRow treeObject = treeData.Rows[treeRowIndex];
            DataRow wmiObject = wmiData.Rows[wmiRowIndex];

            bool autoUpdated = treeObject["IsAutoUpdated"] as bool? ?? false;
            bool ignoreDifferences = treeObject["IsDifferencesIgnored"] as bool? ?? false;
            // NodeId is checked before any property, so a bad row fails before anything is logged
            // or written.
            int nodeId = treeObject["NodeId"] as int? ?? 0;
            if (nodeId == 0)
            {
                throw new InvalidOperationException("Tree object NodeId==0");
            }

            foreach (CompareProperty prop in PropertyMap)
            {
                // Only properties whose values differ and that the subclass permits are touched;
                // the same three-way choice as in RemoveObject then decides between logging,
                // writing and flagging.
                if (!prop.IsSameValue(treeObject, wmiObject) && ShouldUpdateProperty(prop, treeObject, wmiObject))
                {
                    string normalizedWmiValue = prop.NormalizedWmiValue(wmiObject);

                    if (prop.Load(detectionRepository, nodeId))
                    {
                        if (ignoreDifferences)
                        {
                            DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetLeaveProperty, detectId, nodeId, personId, prop.PropertyName, prop.TreeValue, normalizedWmiValue);
                            someDifferencesIgnored = true;
                        }
                        else if (autoUpdated)
                        {
                            // When UpdateValue returns false, nothing is logged and no flag is
                            // set.
                            if (prop.UpdateValue(detectionRepository, prop.TreeValue, normalizedWmiValue, personId))
                            {
                                DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetUpdatedProperty, detectId, nodeId, personId, prop.PropertyName, prop.TreeValue, normalizedWmiValue);
                                someUpdated = true;
                            }
                        }
                        else
                        {
                            DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetPropertyChanged, detectId, nodeId, personId, prop.PropertyName, prop.TreeValue, normalizedWmiValue);
                            someNotUpdated = true;
                        }
                    }
                }
            }
        }

        public static bool CompareAndUpdate(IDetectionRepository detectionRepository, tblDetect detect, int personId)
        {
            // The computer comparer is built first; its constructor throws if the tree holds
            // anything other than one computer row.
            CompareComputer compareComputer = new CompareComputer(detectionRepository, detect, personId);
            // A failed key match stops the run here, logged as a key-component change, before
            // monitors are compared or anything is written.
            if (!compareComputer.Compare())
            {
                DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetKeyComponentChanged, detect, personId);
                return false;
            }
            
            CompareMonitor compareMonitor = new CompareMonitor(detectionRepository, detect, personId);
            // The monitor match result is not checked; unmatched monitors are handled later by
            // Update.
            compareMonitor.Compare();

            // Detection kind 2 returns success after comparing only, with no update and no log
            // entry.
            if (detect.lintDetectKindId == 2)
            {
                return true;
            }

            // Updating also needs the bolUpdate option of this detection; without it a log entry
            // is written and false is returned.
            if (!detectionRepository.GetDetectOptsById(detect.intDetectId).bolUpdate)
            {
                DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetOptsDisabled, detect, personId);
                return false;
            }

            // The computer is updated before the monitors, and each Update call writes to the
            // repository itself.
            Status computerUpdateStatus = compareComputer.Update();
            Status monitorUpdateStatus = compareMonitor.Update();

            // Merge: take the later-declared status, then let SomeNotUpdated from either side win,
            // and turn ignored plus updated into SomeUpdatedAndSomeIgnored. For example, computer
            // SomeUpdated and monitor SomeDifferencesIgnored give SomeDifferencesIgnored by order,
            // then SomeUpdatedAndSomeIgnored.
            var resultStatus = computerUpdateStatus;
            if (monitorUpdateStatus > resultStatus)
            {
                resultStatus = monitorUpdateStatus;
            }

            // SomeNotUpdated is declared before SomeDifferencesIgnored and
            // SomeUpdatedAndSomeIgnored, so the > comparison alone would let those win.
            if (computerUpdateStatus == Status.SomeNotUpdated || monitorUpdateStatus == Status.SomeNotUpdated)
            {
                resultStatus = Status.SomeNotUpdated;
            }
            else if (resultStatus == Status.SomeDifferencesIgnored && (computerUpdateStatus == Status.SomeUpdated || monitorUpdateStatus == Status.SomeUpdated))
            {
                resultStatus = Status.SomeUpdatedAndSomeIgnored;
            }

            // Node names in the computer subtree are recalculated whenever the merged status
            // reports a write.
            if (resultStatus == Status.SomeUpdated || resultStatus == Status.SomeUpdatedAndSomeIgnored)
            {
                detectionRepository.CalcNodeNamesInComputerOrSetSubtree(detect.lintComputerNodeId); 
            }

            // Every merged status returns true; false comes only from the key mismatch or the
            // disabled update option above.
            switch (resultStatus)
            {
                case Status.NothingChanged:
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetNotChanged, detect, personId);
                    return true;

                case Status.SomeUpdated:
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetSuccess, detect, personId);
                    detectionRepository.CalcNodeNamesInComputerOrSetSubtree(detect.lintComputerNodeId);
                    return true;

                case Status.SomeNotUpdated:
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetNotPerformed, detect, personId);
                    return true;

                case Status.SomeDifferencesIgnored:
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetIgnored, detect, personId);
                    return true;

                case Status.SomeUpdatedAndSomeIgnored:
                    detectionRepository.CalcNodeNamesInComputerOrSetSubtree(detect.lintComputerNodeId);
                    DetectLog.Add(detectionRepository, tString.Id.Description_UpdateRootSetSuccessIgnored, detect, personId);
                    return true;
            }

            return true;
        }
    }
}
