/*
 * Form model for assigning one license to objects or editing an existing assignment; IsEdit is
 * true whenever AssignmentId has a value. Load reads the license for its unit, type, multi-assign
 * flag and available count. For a new assignment it copies the cost center and activation key from
 * the license. For an edit it copies the assignment's fields and adds the assignment's own count
 * back to the available count. ToDbModel hands the model to SoftwareLicenseMapper.
 */
using Mimerex.API;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels
{
    public class AssignLicenseViewModel
    {
        public bool IsEdit => AssignmentId.HasValue;

        public int LicenseId { get; set; }

        public int? AssignmentId { get; set; }

        public int? ObjectId { get; set; }

        public List<int> ObjectIds { get; set; }

        public string Objects { get; set; }

        public tblLicHist.LicenseKind QuantityUnit { get; set; }

        public tblLicHist.LicenseType LicenseType { get; set; }

        public int AvailableCount { get; set; }

        /// <summary>
        /// Defaults to 1 for a new assignment; Load replaces it with the stored count when editing.
        /// </summary>
        public int? AssignedCountPerComputer { get; set; } = 1;

        public string ActivationKey { get; set; }

        public string CostCenter { get; set; }

        public string InventoryNumber { get; set; }

        public string Note { get; set; }

        public bool AllowMultipleAssignment { get; set; }

        public int? ExcludeLicenseId { get; set; }

        public AssignLicenseViewModel()
        {
        }

        /// <summary>
        /// Count limits apply to every type except UnlimitedVolume and Floating.
        /// </summary>
        public bool ShouldCheckCount => this.LicenseType != tblLicHist.LicenseType.UnlimitedVolume &&
            this.LicenseType != tblLicHist.LicenseType.Floating;

        /// <summary>
        /// True when any text field is non-empty or an object is chosen. ObjectIds must be non-null
        /// when all earlier checks fail, because Any is then called on it.
        /// </summary>
        public bool IsAtLeastOnFieldFilled()
        {
            return !string.IsNullOrEmpty(ActivationKey) || !string.IsNullOrEmpty(CostCenter) ||
                !string.IsNullOrEmpty(InventoryNumber) || !string.IsNullOrEmpty(Note) ||
                !string.IsNullOrEmpty(ActivationKey) || ObjectId.HasValue || ObjectIds.Any();
        }

        internal void Load(int licenseId, int? assignmentId, ISoftwareLicenseService softwareLicenseService)
        {
            var license = Mimerex.API.AM.License.GetById(licenseId);

            this.AssignmentId = assignmentId;
            this.QuantityUnit = (tblLicHist.LicenseKind)license.LicKindId;
            this.LicenseType = (tblLicHist.LicenseType)license.LicTypeId;

            if (license != null)
            {
                this.LicenseId = licenseId;
                AllowMultipleAssignment = license.MultiAssign;
                this.AvailableCount = softwareLicenseService.GetAvailableCount(license.ToSoftwareLicenseModel());
                // Set to this license only when multiple assignment is off; otherwise null.
                ExcludeLicenseId = !license.MultiAssign ? licenseId : null;

                // A new assignment takes its defaults from the license and stops here.
                if (IsEdit == false)
                {
                    CostCenter = license.txtDepartment;
                    ActivationKey = license.txtActivationKey;
                    return;
                }

                // The null-forgiving access holds because IsEdit guarantees AssignmentId has a
                // value.
                var assignment = softwareLicenseService.GetAssignmentById(AssignmentId!.Value);
                if (assignment != null)
                {
                    CostCenter = assignment.txtDepartment;
                    ActivationKey = assignment.ActivationKey;
                    Note = assignment.txtMemo;
                    InventoryNumber = assignment.txtInventoryNum;
                    ObjectId = assignment.NodeId;
                    AssignedCountPerComputer = assignment.LicensesCount;
                    // The edited assignment's own licenses count as free again. For example, 5
                    // available plus 2 held gives 7, so the same count can be kept without
                    // exceeding the limit.
                    AvailableCount += AssignedCountPerComputer.GetValueOrDefault();
                }
            }
        }

        public tblLicHistItem ToDbModel()
        {
            return SoftwareLicenseMapper.ToTblLicHistItem(this);
        }
    }
}
