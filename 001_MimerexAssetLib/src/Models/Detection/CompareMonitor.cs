/*
 * Compares the monitors found in a detection with the monitor nodes stored under the computer's
 * set node, a case where objects may be added or removed. The constructor collects the child nodes
 * of this class under that parent and loads their tree data. With no parent, or no such children,
 * the tree table stays empty, so every WMI monitor becomes a candidate for addition. Adding also
 * needs the template check below to succeed.
 */
using static Mimerex.API.AM.Model.Kind;
using Mimerex.Asset.Lib.Repository;
using Mimerex.Context;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using tblDetect = Mimerex.API.Common.Model.Database.tblDetect;
using tblClass = Mimerex.API.Common.Model.Database.tblClass;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection
{
    internal class CompareMonitor : CompareObjectBase
    {
        public CompareMonitor(IDetectionRepository detectionRepository, tblDetect detect, int personId) : base(detectionRepository, detect, personId)
        {
            // ParentNodeId queries the repository on every read; AddNewObject reads it again for
            // each new monitor.
            int? parentId = ParentNodeId;
            if (parentId != null)
            {
                List<int> childMonitorNodeIds = detectionRepository.GetChildNodesByClass(parentId.Value, (int)ClassId);
                if (childMonitorNodeIds.Any())
                {
                    treeData = detectionRepository.GetCompareNodesData(childMonitorNodeIds, PropertyMap.Select(x => x.KindCode).ToList());
                }
            }

            wmiData = detectionRepository.GetMonitorWmiCompareData(detectId);
        }

        #region CompareObjectBase members

        protected override bool CanBeObjectAddedOrRemoved => true;

        protected override int? ParentNodeId => detectionRepository.GetComputerSetNodeId(computerNodeId);

        protected override bool TemplateContainsObjectClass => detectionRepository.TemplateSetContainsClass(computerNodeId, (int)ClassId);

        protected override List<CompareProperty> PropertyMap { get; } = new List<CompareProperty>() {
                    new CompareProperty(KindCode.Device_Monitor_SerialNumber, "SerialNumber", true),
                    new CompareProperty(KindCode.Device_Monitor_Caption, "Caption", true),
                    new CompareProperty(KindCode.Computer_Device_DisplayResolution, "Caption", true),
                    new CompareProperty(KindCode.Device_Monitor_Manufacturer, "MonitorManufacturer", false)
            };

        protected override tblClass.ClassCode ClassId { get; } = tblClass.ClassCode.Monitor;

        protected override bool ShouldUpdateProperty(CompareProperty prop, DataRow treeObject, DataRow wmiObject)
        {
            // Every mapped property may be written for monitors, including calls where treeObject
            // is null for a newly created node.
            return true;
        }

        #endregion
    }
}
