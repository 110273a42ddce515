/*
 * Prepares the form for covering a product installation with a license and picks one of three
 * modes: Assign, Share or Trial. The constructor looks up the product and pre-fills the first
 * license the service suggests. Unless only user licenses are wanted, it then checks for a free
 * shared license and for a special license. Each check that finds something overwrites Mode, so
 * Trial beats Share and Share beats Assign. The parameterless constructor leaves every property at
 * its default.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.ViewModels
{
    public class CoverInstallationByLicenseViewModel
    {
        /// <summary>
        /// Set only by the parameterized constructor, so it stays null on an instance built through
        /// the parameterless one.
        /// </summary>
        private readonly ISoftwareLicenseService softwareLicenseService;

        public int? ProductId { get; set; }
        public string ProductName { get; set; }
        public CoverInstallationMode Mode { get; set; }

        public int? PickerLicenseId { get; set; }
        public int? AssignLicenseId { get; set; }
        public int? AssignLicenseItemId { get; set; }
        public string AssignLicenseName { get; set; }

        public int? ShareLicenseObjectId { get; set; }
        public string ShareLicenseNote { get; set; }

        public string SpecialProductNote { get; set; }
        public CustomDateTimeModel SpecialProductValidUntil { get; set; }
        public string SpecialProductValidUntilString { get; set; }

        public string LicenseTypeError { get; set; }

        public CoverInstallationByLicenseViewModel() { }

        public CoverInstallationByLicenseViewModel(ISoftwareLicenseService licenseService, int productId, int computerId = 0, bool onlyUserLicense = false)
        {
            // Assign is the fallback mode; the shared and special checks below may replace it.
            Mode = CoverInstallationMode.Assign;
            ProductId = productId;
            softwareLicenseService = licenseService;
            // With a productId of zero or less, or an unknown product, only Mode and ProductId are
            // filled and no license is suggested.
            if (productId > 0)
            {
                tblProduct product = Product.GetById(productId);
                if (product != null)
                {
                    ProductName = product.FullName;
                    // computerId defaults to 0, so the suggestion is made without a specific
                    // computer unless the caller passes one.
                    IEnumerable<dynamic> licItems = softwareLicenseService.SuggestLicenseForProduct(null, productId, computerId, onlyUserLicense);
                    if (licItems.Any())
                    {
                        // Only the first suggestion is used; the id, item id and name all come
                        // from that same first element.
                        AssignLicenseId = licItems.First().Id;
                        AssignLicenseItemId = licItems.First().ItemId;
                        AssignLicenseName = licItems.First().Name;
                    }
                    if (!onlyUserLicense)
                    {
                        // detekce volne sdilene licence
                        var freeSharedLic = License.GetShared(productId, computerId);
                        // A free shared license found here switches the form to Share, even if an
                        // assignable license was suggested above.
                        if (freeSharedLic != null)
                        {
                            Mode = CoverInstallationMode.Share;
                            ShareLicenseObjectId = freeSharedLic.LicNodeId;
                            ShareLicenseNote = freeSharedLic.txtDesc;
                        }
                        // detekce specialni licence
                        var specialLic = Installation.GetSpecial(productId, computerId);
                        // This check runs after the shared one, so a special license sets Trial
                        // whether or not a shared license was found.
                        if (specialLic != null)
                        {
                            Mode = CoverInstallationMode.Trial;
                            SpecialProductNote = specialLic.txtDesc;
                            // The expiry date is shown as stored, without timezone conversion.
                            SpecialProductValidUntil = new CustomDateTimeModel(specialLic.ValidUntil, true, true) { NoTimezoneConversion = true };
                        }
                    }
                }
            }
        }
    }
}
