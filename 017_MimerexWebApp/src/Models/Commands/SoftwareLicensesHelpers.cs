/*
 * Defines parameter objects for software license commands. SoftwareLicensesHelper and
 * SoftwareHelper share many field names but are unrelated types. SoftwareHelper is the base of the
 * product-detail helpers, and the attachments helper extends SoftwareLicensesHelper. LicenseType
 * comes from tblLicHist through the static import.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using static Mimerex.API.Common.Model.Database.tblLicHist;

namespace Mimerex.WebApp.Models.Commands
{
    public class SoftwareLicensesHelper
    {
        public int SoftwareLicenseId { get; set; }
        public int SelectedCount { get; set; }
        public bool Short { get; set; }
        /// <summary>
        /// Need for license path
        /// </summary>
        public int? ProductId { get; set; }

        public int? ObjectId { get; set; }

        public bool DetailIsDisplayed { get; set; }
        public bool CanModify { get; set; }
        public bool CanDelete { get; set; }
        public bool IsNewPage { get; set; }
        public LicenseType LicenseType { get; set; }
    }

    /// <summary>
    /// Holds organization, cost-center and selection state shared by the product-detail helpers,
    /// plus accessible organization ids and a flag that hides product license commands.
    /// </summary>
    public class SoftwareHelper
    {
        public int? OrganizationId { get; set; }
        public string CostCenter { get; set; }
        public int? SelectedId { get; set; }
        public int SelectedCount { get; set; }
        public bool DetailIsDisplayed { get; set; }
        public bool CanModify { get; set; }
        public bool ShowDelete { get; set; }
        public bool IsNewPage { get; set; }
        public bool Short { get; set; }

        public bool HideProductLicenseCommands { get; set; }
        public IEnumerable<int> accessibleOrganizations { get; set; }
    }

    public class SoftwareLicensesDetailAttachmentsHelper : SoftwareLicensesHelper
    {
        public bool AnySelection { get;  set; }
        public bool HasAnyDocumentFolderChangePermission { get; set; }
        public SoftwareLicensesDetailAttachmentsHelper() { }

        /// <summary>
        /// Sets Short to true and clears the selection; the other inherited fields keep their
        /// defaults, so ProductId and ObjectId stay null.
        /// </summary>
        public SoftwareLicensesDetailAttachmentsHelper(int softwareLicenseId, bool hasAnyDocumentFolderChangePermission)
        {
            SoftwareLicenseId = softwareLicenseId;
            Short = true;
            AnySelection = false;
            HasAnyDocumentFolderChangePermission = hasAnyDocumentFolderChangePermission;
        }
    }

}
