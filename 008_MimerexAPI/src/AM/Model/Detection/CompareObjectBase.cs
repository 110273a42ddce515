/*
 * Reconciles object rows stored in the tree with rows from a WMI scan, and writes the differences
 * back through the repositories. A subclass fills treeData and wmiData and supplies the property
 * map and the flags. Compare must run before Update, because it builds the pairing of tree rows to
 * scan rows that Update walks. Update then changes properties of paired rows, sends unpaired tree
 * rows to removal and turns leftover scan rows into new objects, each step gated by the subclass
 * flags, and it logs every applied change. CompareAndUpdate drives this sequence for a computer
 * and picks the log entry from the result.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Mimerex.API.AM.Model.Detection
{
    internal abstract class CompareObjectBase : IDisposable
    {
        protected readonly int detectId;
        protected readonly int computerNodeId;
        protected readonly int personId;

        protected readonly IDetectionRepository detectionRepository;
        protected readonly IObjectPropertyRepository objectPropertyRepository;

        protected DataTable treeData = new();
        protected DataTable wmiData = new();
        private readonly Dictionary<int, int?> existingDevices = new(); // key: tree row index, value: wmi row index or null if not found in wmi data
        private readonly List<int> newWmiDevices = new();              // wmi rows indexes of objects which are not in database (should be added)
        /// <summary>
        /// Set by any applied property change or removal; Update reads it to choose its returned
        /// status.
        /// </summary>
        private bool someUpdated;
        private readonly List<ScanChange> ignoredChanges = new();      // changes which can't be applied (e.g. serial number of computer)
        private readonly List<ScanChange> notUpdatedChanges = new(); // differences which was not applied due to empty value in scan


        protected abstract List<CompareProperty> PropertyMap { get; }
        protected abstract tblClass.ClassCode ClassId { get; }

        protected abstract bool ShouldUpdateProperty(CompareProperty prop, DataRow treeObject, DataRow wmiObject);

        protected abstract bool CanBeObjectAddedOrRemoved { get; }

        protected abstract int? ParentNodeId { get; } // if this object is added due to detection (e.g. monitor), this is the parent node id in which it should be added

        protected abstract bool TemplateContainsObjectClass { get; }

        public CompareObjectBase(IDetectionRepository detectionRepository, IObjectPropertyRepository objectPropertyRepository, tblDetect detect, int personId)
        {
            this.detectionRepository = detectionRepository;
            this.objectPropertyRepository = objectPropertyRepository;
            this.detectId = detect.intDetectId;
            this.computerNodeId = detect.lintComputerNodeId;
            this.personId = personId;
        }

        /// <summary>
        /// Frees both tables, including those a subclass constructor loaded into these fields.
        /// </summary>
        public void Dispose()
        {
            treeData?.Dispose();
            wmiData?.Dispose();
        }

        /// <summary>
        /// Pairing is greedy: each tree row takes the first scan row not yet taken whose key
        /// properties match. Take tree rows 0 and 1 and scan rows 0 to 2, where tree 0 matches scan
        /// 1 and tree 1 matches nothing. The pairing is then {0: 1, 1: null}, scan rows 0 and 2
        /// become new, and the result is true because one pair exists. It returns false only when
        /// tree rows exist and none of them paired.
        /// </summary>
        public bool Compare()
        {
            for (int i = 0; i < treeData.Rows.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < wmiData.Rows.Count; j++)
                {
                    // don't add same wmi row to multiple tree rows
                    if (!existingDevices.ContainsValue(j) && CheckKeyProperties(i, j))
                    {
                        existingDevices[i] = j;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // Every tree row gets an entry, so Update visits each one. Dictionary.Add
                    // throws if Compare runs twice on one instance.
                    existingDevices.Add(i, null);
                }
            }

            for (int j = 0; j < wmiData.Rows.Count; j++)
            {
                if (!existingDevices.ContainsValue(j))
                {
                    newWmiDevices.Add(j);
                }
            }

            if (existingDevices.Count > 0)
            {
                return existingDevices.Values.Where(x => x is not null).Any();
            }
            else
            {
                // probably nothing; we still need to run Update() to find added new objects (new computer for example)
                return true;
            }
        }

        /// <summary>
        /// All key properties in the map must agree. If the map has no key properties, the loop is
        /// empty and any pair matches.
        /// </summary>
        protected bool CheckKeyProperties(int treeRowIndex, int wmiRowIndex)
        {
            DataRow treeObject = treeData.Rows[treeRowIndex];
            DataRow wmiObject = wmiData.Rows[wmiRowIndex];
            foreach (CompareProperty keyProperty in PropertyMap.Where(x => x.IsKey))
            {
                if (!keyProperty.IsKeySameValue(treeObject, wmiObject))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rows are handled in the order Compare left them: first updates and removals for tree
        /// rows, then additions. Before Compare runs, both collections are empty, so this returns
        /// NothingChanged without touching anything.
        /// </summary>
        public Status Update()
        {
            if (!existingDevices.Any() && !newWmiDevices.Any())
            {
                // there are no difference, nothing to update
                return Status.NothingChanged;
            }

            foreach (int treeRowIndex in existingDevices.Keys)
            {
                int? wmiRowIndex = existingDevices[treeRowIndex];
                if (wmiRowIndex is null)
                {
                    // object is no longer in the wmi data - we need to remove it
                    RemoveObject(treeRowIndex);
                }
                else
                {
                    UpdateProperties(treeRowIndex, wmiRowIndex.Value, personId);
                }
            }

            // add the rest of wmi data as new object in tree data

            foreach (int wmiRowIndex in newWmiDevices)
            {
                int? nodeId = AddNewObject();
                if (nodeId != null)
                {
                    UpdateNewObjectProperties(nodeId.Value, wmiRowIndex, personId);
                }
            }

            if (someUpdated)
            {
                return Status.SomeUpdated;
            }

            return Status.NothingChanged;
        }

        /// <summary>
        /// Writes every allowed property of a freshly created node from its scan row. The tree row
        /// passed to ShouldUpdateProperty is null, so overrides must not read it. Values skip the
        /// IsSameValue check that existing objects go through.
        /// </summary>
        private void UpdateNewObjectProperties(int nodeId, int wmiRowIndex, int personId)
        {
            DataRow wmiObject = wmiData.Rows[wmiRowIndex];
            foreach (CompareProperty prop in PropertyMap)
            {
                if (ShouldUpdateProperty(prop, null, wmiObject))
                {
                    LoadTypedValue(wmiObject, prop, out var wmiValueString, out var wmiValueDate, out var wmiValueDouble, out var wmiValueInt);

                    if (prop.Load(detectionRepository, nodeId) && prop.UpdateValue(objectPropertyRepository, nodeId, prop.TreeValue, wmiValueString, wmiValueDate, wmiValueDouble, wmiValueInt, personId, isAddNewObject: true))
                    {
                        string treeValueString = prop.TreeValue?.ToString();
                        DetectLog.Add(detectionRepository, tString.Id.DetectPropertyChanged, detectId, nodeId, personId, prop.PropertyName, treeValueString, prop.NormalizedWmiValue(wmiObject));
                        someUpdated = true;
                    }
                }
            }
        }

        private static void LoadTypedValue(DataRow wmiObject, CompareProperty prop, out string wmiValueString, out DateTime? wmiValueDate, out double? wmiValueDouble, out int? wmiValueInt)
        {
            wmiValueString = null;
            wmiValueDate = null;
            wmiValueDouble = null;
            wmiValueInt = null;

            object wmiObj = wmiObject[prop.WmiAttribute];
            if (wmiObj is null || wmiObj == DBNull.Value)
            {
                return;
            }

            switch (prop.DbColumnType)
            {
                case KindDataType.KindDataTypeIdEnum.User:
                    wmiValueInt = (int)wmiObj;
                    break;
                case KindDataType.KindDataTypeIdEnum.Float:
                    if (wmiObj is long l)
                    {
                        wmiValueDouble = l;
                    }
                    else if (wmiObj is double d)
                    {
                        wmiValueDouble = d;
                    }
                    else if (wmiObj is int i)
                    {
                        wmiValueDouble = i;
                    }
                    else
                    {
                        wmiValueDouble = Convert.ToDouble(wmiObj);
                    }
                    break;
                case KindDataType.KindDataTypeIdEnum.Date:
                    wmiValueDate = (DateTime)wmiObj;
                    break;
                default:
                    wmiValueString = prop.NormalizedWmiValue(wmiObject);
                    break;
            }
        }

        /// <summary>
        /// Returns null unless the subclass allows adding, names a parent node and has the class in
        /// its template. In that case the scan row gets no node and no properties.
        /// </summary>
        private int? AddNewObject()
        {
            if (CanBeObjectAddedOrRemoved && ParentNodeId.HasValue && TemplateContainsObjectClass)
            {
                return detectionRepository.CreateNewObject((int)ClassId, ParentNodeId.Value, personId);
            }

            return null;
        }

        private void RemoveObject(int treeRowIndex)
        {
            // The as cast gives null when the cell is DBNull or not an int. That null becomes 0
            // and raises the error before any removal.
            int nodeId = (treeData.Rows[treeRowIndex]["NodeId"] as int?) ?? 0;
            if (nodeId == 0)
            {
                throw new InvalidOperationException("Tree object NodeId is 0");
            }

            // The NodeId check above still applies when removal is turned off, so a bad row throws
            // even for classes that never remove.
            if (CanBeObjectAddedOrRemoved)
            {
                detectionRepository.MoveObjectToRecycleBin(nodeId, personId);
                someUpdated = true;
            }
        }

        /// <summary>
        /// Nothing is written when the stored and scanned values already match, when the subclass
        /// vetoes the property, or when loading the stored value fails. The checks short-circuit in
        /// that order, so the repository load runs only for properties that differ.
        /// </summary>
        protected void UpdateProperties(int treeRowIndex, int wmiRowIndex, int personId)
        {
            DataRow treeObject = treeData.Rows[treeRowIndex];
            DataRow wmiObject = wmiData.Rows[wmiRowIndex];
            int nodeId = (treeObject["NodeId"] as int?) ?? 0;
            if (nodeId == 0)
            {
                throw new InvalidOperationException("Tree object NodeId is 0");
            }

            foreach (var prop in PropertyMap)
            {
                // not updating, when both wmi value and tree value are equal
                if (!prop.IsSameValue(treeObject, wmiObject) && ShouldUpdateProperty(prop, treeObject, wmiObject) && prop.Load(detectionRepository, nodeId))
                {
                    LoadTypedValue(wmiObject, prop, out var wmiValueString, out var wmiValueDate, out var wmiValueDouble, out var wmiValueInt);

                    object treeValue = prop.TreeValue;
                    // The old value is taken before UpdateValue, so the log records the value as
                    // it was before the write.
                    string treeValueString = prop.TreeValue?.ToString();
                    string wmiValueNormalizedString = prop.NormalizedWmiValue(wmiObject);

                    if (prop.UpdateValue(objectPropertyRepository, nodeId, treeValue, wmiValueString, wmiValueDate, wmiValueDouble, wmiValueInt, personId, isAddNewObject: false))
                    {
                        DetectLog.Add(detectionRepository, tString.Id.DetectPropertyChanged, detectId, nodeId, personId, prop.PropertyName, treeValueString, wmiValueNormalizedString);
                        someUpdated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a computer comparer, whose constructor throws unless exactly one tree row exists,
        /// and disposes it on return. A failed Compare logs a core hardware change and returns
        /// false. A detection kind of 2 stops after comparing and returns true without writing.
        /// Otherwise Update runs, and its status chooses the log entry.
        /// </summary>
        public static bool CompareAndUpdate(IDetectionRepository detectionRepository, IObjectPropertyRepository objectPropertyRepository, tblDetect detect, int personId)
        {
            using var comparer = new CompareComputer(detectionRepository, objectPropertyRepository, detect, personId);
            if (!comparer.Compare())
            {
                DetectLog.Add(detectionRepository, tString.Id.DetectCoreHwComponentsChanged, detect, personId);
                return false;
            }

            if (detect.lintDetectKindId == 2)
            {
                // HardwareAll
                return true;
            }

            Status updateStatus = comparer.Update();
            if (updateStatus == Status.SomeUpdated)
            {
                detectionRepository.CalcNodeNamesInComputerOrSetSubtree(detect.lintComputerNodeId);
            }

            // Both handled statuses return true, and any other status falls through to the final
            // true.
            switch (updateStatus)
            {
                case Status.NothingChanged:
                    DetectLog.Add(detectionRepository, tString.Id.DetectHwNothingChanged, detect, personId);
                    return true;
                case Status.SomeUpdated:
                    DetectLog.Add(detectionRepository, tString.Id.DetectHwUpdatedByDetect, detect, personId);
                    detectionRepository.CalcNodeNamesInComputerOrSetSubtree(detect.lintComputerNodeId);
                    return true;
            }

            return true;
        }

        /// <summary>
        /// ToString renders one line. A property change prints as "- type - prop: old -&gt; new";
        /// without PropName, a removed object prints as "- type (name) -&gt; X".
        /// </summary>
        private record ScanChange(string ObjectType)
        {
            public string PropName { get; init; }
            public string OldVal { get; init; }
            public string NewVal { get; init; }
            public string ObjectName { get; init; }

            public override string ToString()
            {
                if (PropName is not null)
                {
                    return $"- {ObjectType} - {PropName}: {OldVal} -> {NewVal}";
                }
                return $"- {ObjectType} ({ObjectName}) -> X";
            }
        }

        /// <summary>
        /// Update returns only NothingChanged or SomeUpdated.
        /// </summary>
        public enum Status
        {
            KeyComponentOk,
            NothingChanged,
            SomeUpdated,
            KeyComponentChanged
        }
    }
}
