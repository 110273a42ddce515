/*
 * Edit form model for a software license. The service-taking constructor prepares a new license:
 * ValidFrom is today's UTC date, the other dates are empty, and it captures custom columns and the
 * organization field setting. LoadData builds and returns a separate model from the stored license
 * and derives IsAlreadyAssigned and ExceededLicense from the assignment row count. Those two flags
 * decide which options the quantity-unit and license-type lists offer. ToDbModel maps the form
 * back through SoftwareLicenseMapper.
 */
using Mimerex.API;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.WebApp.ViewModels
{
    public class SoftwareLicenseEditModel
    {
        public int? Id { get; set; }

        public bool IsPopup { get; set; }

        public bool CoverComponents { get; set; } = true;

        /// <summary>
        /// Zda aplikovat změnu střediska i v přiřazeních k licenci
        /// </summary>
        public bool? ChangeCostCenterInAssignments { get; set; }

        /// <summary>
        /// Zda aplikovat změnu aktivačního klíče i v přiřazeních k licenci
        /// </summary>
        public bool? ChangeActivationKeyInAssignments { get; set; }

        public string Name { get; set; }

        public bool NameEdited { get; set; }

        public bool NoProductInstallation { get; set; }

        public string Note { get; set; }

        public int? Quantity { get; set; }

        public int ProductId { get; set; }

        public int QuantityUnitId { get; set; }

        public int LicenseTypeId { get; set; }

        public CustomDateTimeModel ValidFrom { get; set; }

        public CustomDateTimeModel ValidTo { get; set; }

        public CustomDateTimeModel UpgradeSupportTo { get; set; }

        public int? Organization { get; set; }

        public string CostCenter { get; set; }

        public string ActivationKey { get; set; }

        public string InventoryNumber { get; set; }

        public string LicenseIdExternal { get; set; }

        public bool AllowMultipleAssigment { get; set; }

        public bool AutomaticAssignment { get; set; }

        public bool IsAlreadyAssigned { get; set; }

        public bool ExceededLicense { get; set; }

        public bool IsAlreadyAssignedToSameObject { get; set; }

        public string AutomaticAssignmentFilter { get; set; }

        public CustomColumns CustomCols { get; set; }

        public bool IsOnlyForUser { get; set; }

        public bool ShowOrganizationField { get; set; }

        /// <summary>
        /// Treats 0 like no organization: 0 or null gives null, 12 gives 12. This pairs with
        /// LoadData turning a null Organization into 0.
        /// </summary>
        public int? OrganizationNode => Organization != null && Organization != 0 ? Organization.Value : null;

        /// <summary>
        /// Creates a new instance on every read: by license id when Id is set, otherwise through
        /// the constructor taking true. The constructor and LoadData copy it once into CustomCols.
        /// </summary>
        public CustomColumns CustomColumns
        {
            get
            {
                return Id.HasValue
                    ? new CustomColumns(Id.Value, "LicHistCust")
                    : new CustomColumns(true, "LicHistCust");
            }
        }

        /// <summary>
        /// Unit ids 1 to 5 are per device, user, connection, processor and core. The per-user
        /// option is disabled for OEM licenses, mirroring the OEM option being disabled for
        /// per-user units in GetLicenseTypeList, so the two cannot be chosen together from these
        /// lists.
        /// </summary>
        public IEnumerable<SelectListItem> GetQuantityUnitList
        {
            get
            {
                var licPerDeviceList = new SelectListItem()
                {
                    Selected = (this.QuantityUnitId == 1),
                    Text = Localization.PerDevice,
                    Value = 1.ToString()
                };

                var licPerUserList = new SelectListItem()
                {
                    Selected = (this.QuantityUnitId == 2),
                    Text = Localization.PerUser,
                    Value = 2.ToString(),
                    Disabled = (this.LicenseTypeId == (int)tblLicHist.LicenseType.OEM)
                };

                var licPerConnectionList = new SelectListItem()
                {
                    Selected = (this.QuantityUnitId == 3),
                    Text = Localization.PerConnection,
                    Value = 3.ToString()
                };

                var licPerCPUList = new SelectListItem()
                {
                    Selected = (this.QuantityUnitId == 4),
                    Text = Localization.PerProcessor,
                    Value = 4.ToString()
                };

                var licPerProcCoreList = new SelectListItem()
                {
                    Selected = (this.QuantityUnitId == 5),
                    Text = Localization.PerCore,
                    Value = 5.ToString()
                };

                // Once assignments exist, a non-per-user license cannot switch to per-user. For
                // example, an assigned per-core license (5) is offered device, processor, core and
                // connection, in that order.
                if (this.IsAlreadyAssigned && this.QuantityUnitId != 2/*LicPerUser */)
                { // dropdown pokud už je automatické přirazení, ale je fakt perdevice, nebo je proce, nebo core
                    return new List<SelectListItem> { licPerDeviceList, licPerCPUList, licPerProcCoreList, licPerConnectionList };
                }

                // An assigned per-user license is locked to per-user. IsOnlyForUser forces the
                // same single option even when another unit is stored, in which case nothing is
                // marked selected.
                if (this.ReadOnlyQuantity() || this.IsOnlyForUser)
                {
                    return new List<SelectListItem> { licPerUserList };
                }

                return new List<SelectListItem> { licPerDeviceList, licPerUserList, licPerConnectionList, licPerCPUList, licPerProcCoreList };
            }
        }

        /// <summary>
        /// The Selected flags follow LicenseTypeId, and OEM is disabled while the unit is User.
        /// </summary>
        public IEnumerable<SelectListItem> GetLicenseTypeList
        {
            get
            {
                var licStandartList = new SelectListItem()
                {
                    Selected = (this.LicenseTypeId == (int)tblLicHist.LicenseType.Normal),
                    Text = Localization.Normal,
                    Value = ((int)tblLicHist.LicenseType.Normal).ToString()
                };

                var licUnlimitedList = new SelectListItem()
                {
                    Selected = (this.LicenseTypeId == (int)tblLicHist.LicenseType.UnlimitedVolume),
                    Text = Localization.UnlimitedVolumeLicense,
                    Value = ((int)tblLicHist.LicenseType.UnlimitedVolume).ToString()
                };

                var licFloatList = new SelectListItem()
                {
                    Selected = (this.LicenseTypeId == (int)tblLicHist.LicenseType.Floating),
                    Text = Localization.Floating,
                    Value = ((int)tblLicHist.LicenseType.Floating).ToString()
                };

                var licOemList = new SelectListItem()
                {
                    Selected = (this.LicenseTypeId == (int)tblLicHist.LicenseType.OEM),
                    Text = Localization.OEM,
                    Value = ((int)tblLicHist.LicenseType.OEM).ToString(),
                    Disabled = (this.QuantityUnitId == (int)tblLicHist.LicenseKind.User)
                };

                // Too many assignments for the quantity leave only UnlimitedVolume and Floating.
                // These are the two types AssignLicenseViewModel.ShouldCheckCount exempts from
                // count checks.
                if (this.ExceededLicense)
                { // dropdown pokud je překročen počet licencí
                    return new List<SelectListItem> { licUnlimitedList, licFloatList };
                }

                return new List<SelectListItem> { licStandartList, licUnlimitedList, licFloatList, licOemList };
            }
        }

        #region Konstruktor

        public SoftwareLicenseEditModel()
        {

        }

        public SoftwareLicenseEditModel(ISoftwareLicenseService licenseService)
        {
            // NoTimezoneConversion keeps the date as entered. All three date models are built the
            // same way here and in LoadData.
            ValidFrom = new CustomDateTimeModel(DateTime.UtcNow.Date, true, true) { NoTimezoneConversion = true };
            ValidTo = new CustomDateTimeModel(null, true, true) { NoTimezoneConversion = true };
            UpgradeSupportTo = new CustomDateTimeModel(null, true, true) { NoTimezoneConversion = true };

            // Snapshot of the custom columns for a new license, since Id is not yet set.
            CustomCols = this.CustomColumns;
            ShowOrganizationField = licenseService.ShowOrganizationField();
        }
        #endregion

        #region Metody

        /// <summary>
        /// Same condition as DisableQuantityUnit: per-user quantity becomes read-only once
        /// assignments exist.
        /// </summary>
        public bool ReadOnlyQuantity()
        {
            return this.IsAlreadyAssigned && this.QuantityUnitId == 2/*LicPerUser*/;
        }

        public bool ShowAutomaticAssignmentSetting()
        {
            return this.QuantityUnitId != 5 || this.QuantityUnitId != 2/*LicPerUser*/ ||
                        this.LicenseTypeId != 4 /*LicenceType_OEM*/;
        }

        public bool DisableQuantityUnit()
        {
            return this.IsAlreadyAssigned && this.QuantityUnitId == 2;
        }

        /// <summary>
        /// The quantity field is hidden only for unlimited volume licenses.
        /// </summary>
        public bool ShowQuantityField()
        {
            return this.LicenseTypeId != (int)tblLicHist.LicenseType.UnlimitedVolume;
        }

        public tblLicHist ToDbModel()
        {
            return SoftwareLicenseMapper.ToTblLicHist(this);
        }

        /// <summary>
        /// Returns a new model from the mapper and leaves this instance unchanged apart from Id, so
        /// the caller must use the returned object.
        /// </summary>
        public async Task<SoftwareLicenseEditModel> LoadData(int id, ISoftwareLicenseService softwareLicenseService)
        {
            Id = id;
            var model1 = Mimerex.API.AM.License.GetById(id);
            var model = SoftwareLicenseMapper.ToSoftwareLicenseEditModel(model1);
            // Dates are rebuilt from the stored license with the same options as in the
            // constructor.
            model.ValidFrom = new CustomDateTimeModel(model1.dteDate, true, true) { NoTimezoneConversion = true };
            model.ValidTo = new CustomDateTimeModel(model1.dteDateExpire, true, true) { NoTimezoneConversion = true };
            model.UpgradeSupportTo = new CustomDateTimeModel(model1.dteUpgradeTo, true, true) { NoTimezoneConversion = true };
            model.ShowOrganizationField = softwareLicenseService.ShowOrganizationField();
            model.CustomCols = model.CustomColumns;
            model.NameEdited = true;

            // A missing organization becomes 0 so the field has a value; OrganizationNode turns 0
            // back into null.
            model.Organization ??= 0;
            int assignmentsCount = await softwareLicenseService.GetAssignmentRowsCountAsync(id);
            model.IsAlreadyAssigned = assignmentsCount > 0;
            // Compares assignment rows with the quantity. With a quantity of 10, 12 rows sets the
            // flag and 10 rows does not; a null quantity never does.
            model.ExceededLicense = assignmentsCount > model.Quantity && model.Quantity != null;
            model.IsAlreadyAssignedToSameObject = softwareLicenseService.IsAssignedToSameObject(id);
            return model;
        }
        #endregion
    }
}
