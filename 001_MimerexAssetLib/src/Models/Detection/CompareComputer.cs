/*
 * Compares the single computer node in the tree with the computer data gathered for one detection,
 * as the fixed one-object case of CompareObjectBase. The constructor loads both tables and rejects
 * any tree result other than exactly one row, so Compare always has one tree row to match. Adding
 * or removing objects is switched off, so only property changes can come out of Update. The
 * caption is a match key only when the repository says so for this class; otherwise no property is
 * a key and the first WMI row, if any, matches.
 */
using static Mimerex.API.AM.Model.Kind;
using Mimerex.Asset.Lib.Repository;
using Mimerex.Context;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using tblDetect = Mimerex.API.Common.Model.Database.tblDetect;
using tblClass = Mimerex.API.Common.Model.Database.tblClass;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection
{
    internal class CompareComputer : CompareObjectBase
    {
        public CompareComputer(IDetectionRepository detectionRepository, tblDetect detect, int personId) : base(detectionRepository, detect, personId)
        {
            // Auto-property initializers run before the constructor body, so PropertyMap already
            // exists here, and setting IsKey changes only this instance's list.
            PropertyMap.First(x => x.KindCode == KindCode.tString_Caption).IsKey = detectionRepository.IsClassKeyIdentificationComponent(ClassId);

            // The tree query is limited to this computer node and to the kinds listed in
            // PropertyMap, while the WMI side is fetched by detection id.
            List<int> nodeIds = new List<int>() { computerNodeId };
            treeData = detectionRepository.GetCompareNodesData(nodeIds, PropertyMap.Select(x => x.KindCode).ToList());
            wmiData = detectionRepository.GetComputerWmiCompareData(detectId);

            // Zero or several tree rows stop construction with an exception before any comparing
            // is done; CompareAndUpdate does not catch it.
            if (treeData.Rows.Count != 1)
            {
                throw new InvalidOperationException("Computer have no data or multiple data in the database.");
            }
        }

        #region CompareObjectBase members

        /// <summary>
        /// Because this is false, RemoveObject leaves an unmatched computer untouched and
        /// AddNewObject returns null for every extra WMI row.
        /// </summary>
        protected override bool CanBeObjectAddedOrRemoved => false;

        /// <summary>
        /// Objects are never created for this class, so no parent node is needed.
        /// </summary>
        protected override int? ParentNodeId => null;

        protected override bool TemplateContainsObjectClass => false;

        protected override List<CompareProperty> PropertyMap { get; } = new List<CompareProperty>() {
                    new CompareProperty(KindCode.tString_Caption, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_Vendor, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_Chassis, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_MemoryInstalled, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_BIOS, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_Processor, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_BaseBoard, false),
                    new CompareProperty(KindCode._ItemSerialNumber, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastHwDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastBiosDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastSwDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastLicsDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastUserDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastPersDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastPackDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastSetupDetection, false),
                    new CompareProperty(KindCode.Computer_HW_Specification_LastCompanyDetection, false),
                    new CompareProperty(KindCode.Computer_OsNameOnly, false),
                    new CompareProperty(KindCode.Computer_OsRelease, false),
                    new CompareProperty(KindCode.Computer_OsServicePackVersion, false),
                    new CompareProperty(KindCode.Computer_ResourceSpecification_LogicalCpusCount, false),
                    new CompareProperty(KindCode.Computer_OS_MachineType, false),
        };

        protected override tblClass.ClassCode ClassId { get; } = tblClass.ClassCode.Computer;

        protected override bool ShouldUpdateProperty(CompareProperty prop, DataRow treeObject, DataRow wmiObject)
        {
            // Logical CPU count and machine type are written only when the WMI baseboard text
            // contains "virtual" in any letter case; for example a baseboard value "Virtual
            // Machine" allows both, while a board name without that word blocks them.
            if ((int)prop.KindCode == (int)KindCode.Computer_ResourceSpecification_LogicalCpusCount || prop.KindCode == KindCode.Computer_OS_MachineType)
            {
                // The baseboard is read from the WMI column named after the enum member; a DBNull
                // value turns into an empty string and so blocks the update. treeObject is never
                // read here, so the null passed for new objects does no harm.
                string x = wmiObject[KindCode.Computer_ResourceSpecification_BaseBoard.ToString()].ToString();
                if (x != null && x.ToLower().Contains("virtual"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Every other property is always eligible.
            return true;
        }

        #endregion
    }
}
