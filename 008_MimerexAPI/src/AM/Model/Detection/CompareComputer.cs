/*
 * Compares one computer's stored property values with the WMI scan data of a detection, as a
 * concrete case of the base comparer. The constructor loads the computer node's tree row and the
 * scan rows, and it stops unless exactly one tree row came back. Its flags turn off adding,
 * removing and parent placement, so the base Update only rewrites properties of the existing
 * computer. ShouldUpdateProperty lets host name and computer kind change only for virtual
 * machines. The static map pairs each kind code with its WMI column and value type.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.AM.Model.Detection
{
    internal class CompareComputer : CompareObjectBase
    {
        /// <summary>
        /// False makes the base RemoveObject and AddNewObject skip their repository calls. A
        /// computer missing from the scan is never moved to the recycle bin, and extra scan rows
        /// never create nodes.
        /// </summary>
        protected override bool CanBeObjectAddedOrRemoved => false;
        protected override int? ParentNodeId => null;
        protected override bool TemplateContainsObjectClass => false;

        protected override List<CompareProperty> PropertyMap { get; } = StaticPropertyMap;
        protected override tblClass.ClassCode ClassId { get; } = tblClass.ClassCode.Computer;

        public CompareComputer(IDetectionRepository detectionRepository, IObjectPropertyRepository objectPropertyRepository, tblDetect detect, int personId)
            : base(detectionRepository, objectPropertyRepository, detect, personId)
        {
            // The lookup takes a list of node ids, but the computer is compared alone, so the list
            // holds only the node id taken from the detect.
            var nodeIds = new List<int> { computerNodeId };

            treeData = detectionRepository.GetCompareNodesData(nodeIds, PropertyMap);
            wmiData = detectionRepository.GetComputerWmiCompareData(detectId);

            // The base comparison pairs tree rows with scan rows, and a computer must map to a
            // single node row. Zero or several rows stop the detection here, before anything is
            // compared.
            if (treeData.Rows.Count != 1)
            {
                throw new InvalidOperationException("Computer has no data or multiple data in the database.");
            }
        }

        protected override bool ShouldUpdateProperty(CompareProperty prop, System.Data.DataRow treeObject, System.Data.DataRow wmiObject)
        {
            // Only these two kinds depend on the model. For a model such as "Virtual Machine", the
            // lowered text contains "virtual" and both update; otherwise they keep their stored
            // value. treeObject is not read here, so the null the base passes for new objects does
            // no harm.
            if (prop.KindCode == Kind.KindCode.VmHostName || prop.KindCode == Kind.KindCode.ComputerKind)
            {
                // Enum ToString yields the member name, so this reads the same WMI column that the
                // map's Model entry uses. A DBNull cell turns into an empty string, and the check
                // then fails.
                string model = wmiObject[Kind.KindCode.Model.ToString()].ToString();
                // update only VM, BM properties are untouched
                return model is not null && model.ToLower().Contains("virtual");
            }
            return true; // update always unless VM ignoring condition
        }

        /// <summary>
        /// Each entry gives a kind code, a flag, the WMI column name and the value type. The type
        /// chooses which typed value the base LoadTypedValue fills. RamSizeGb,
        /// TotalStorageCapacityGb, NumberOfHardDrives and NumberOfProcessors arrive as doubles, and
        /// the rest as normalized strings.
        /// </summary>
        internal static List<CompareProperty> StaticPropertyMap { get; } = new List<CompareProperty>
        {
            new (Kind.KindCode.BIOS_SN, false,                          "BiosSerialNumber", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.Manufacturer, false,                     "Manufacturer", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.DnsDomain, false,                        "DnsDomain", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.AdDomain, false,                         "AdDomain", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.PartOfDomain, false,                     "PartOfTheDomain", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.ChassisType, false,                      "CaseKind", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.Model, false,                            "Model", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.PcDescription, false,                    "Description", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.LastLoggedUser, false,                   "LastLoggedOnUser", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.NumberOfLogicalProcessors, false,        "NumberOfLogicalCpuCores", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.RAMCapacityInGB, false,                  "RamSizeGb", KindDataType.KindDataTypeIdEnum.Float),
            new (Kind.KindCode.TotalStorageSpaceInGB, false,            "TotalStorageCapacityGb", KindDataType.KindDataTypeIdEnum.Float),
            new (Kind.KindCode.HdQuantity, false,                       "NumberOfHardDrives", KindDataType.KindDataTypeIdEnum.Float),
            new (Kind.KindCode.Procesor, false,                         "Cpu", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.ProcesorQuantity, false,                 "NumberOfProcessors", KindDataType.KindDataTypeIdEnum.Float),
            new (Kind.KindCode.OperatingSystem, false,                  "OperatingSystem", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.MACAddresses, false,                     "MacAddresses", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.IPAddresses, false,                      "IpAddresses", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.GraphicCard, false,                      "GraphicCard", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.NumberOfCores, false,                    "NumberOfPhysicalCpuCores", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.VmHostName, false,                       "HostComputer", KindDataType.KindDataTypeIdEnum.Text),
            new (Kind.KindCode.ComputerKind, false,                     "ComputerKind", KindDataType.KindDataTypeIdEnum.Text),
        };
    }
}
