/*
 * Collects the cost center, note and inventory number shared by several license assignments so
 * they can be edited together. Load stores the license id and the assignment ids, both as a
 * sequence and as a comma-joined string, then fetches the assignments through the license service.
 * Each shared field keeps its value only when all fetched assignments agree on it; otherwise it is
 * left empty. Load needs the constructor that takes the service, because the parameterless one
 * leaves the service unset.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels
{
    public class AssignLicenseMultiEditModel
    {
        private readonly ISoftwareLicenseService softwareLicenseService;

        public string Note { get; set; }

        public bool NoteEnabled { get; set; }

        public string InventoryNumber { get; set; }

        public bool InventoryNumberEnabled { get; set; }

        public string CostCenter { get; set; }

        public bool CostCenterEnabled { get; set; }

        public int LicenseId { get; set; }

        public string AssignmentsIdsString { get; set; }

        public IEnumerable<int> AssignmentsIds { get; set; }

        public AssignLicenseMultiEditModel()
        {
        }

        public AssignLicenseMultiEditModel(ISoftwareLicenseService licenseService)
        {
            softwareLicenseService = licenseService;
        }

        /// <summary>
        /// At least one assignment must come back, because the first one is read by index; an empty
        /// result throws ArgumentOutOfRangeException. The Enabled flags are not set here.
        /// </summary>
        internal void Load(int licenseId, IEnumerable<int> assignmentsIds)
        {
            LicenseId = licenseId;
            AssignmentsIds = assignmentsIds;
            // Ids {3, 7} become "3,7".
            AssignmentsIdsString = string.Join(",", assignmentsIds);
            var assignments = softwareLicenseService.GetAssignments(assignmentsIds).ToList();

            // load CostCenter
            var costCenter = assignments[0].txtDepartment;
            // Departments "A","A" give "A"; "A","B" give an empty string, so a mixed value shows
            // as blank. Note and InventoryNumber follow the same rule.
            CostCenter = (assignments.All(x => x.txtDepartment == costCenter)) ? costCenter : string.Empty;

            // load Note
            var note = assignments[0].txtMemo;
            Note = (assignments.All(x => x.txtMemo == note)) ? note : string.Empty;

            // load InventoryNumber
            var inventoryNumber = assignments[0].txtInventoryNum;
            InventoryNumber = (assignments.All(x => x.txtInventoryNum == inventoryNumber)) ? inventoryNumber : string.Empty;
        }
    }
}
