/*
 * Holds one software licence's fields for display, builds a filled instance from the licence
 * facade, and maps the licence enums to localized names. GetById does not use the instance it is
 * called on. It loads the licence by id and maps it with SoftwareLicenseMapper. When asked, it
 * also gets the available and total counts from the licence service. Last, it puts a localized
 * placeholder in place of a missing organization. The two static helpers turn the kind and type
 * enums into user-facing strings and return null for any value they do not list.
 */
using System;
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
  // The namespace Mimerex.WebApp.Models.License would hide the licence facade otherwise.
  using License = Mimerex.API.AM.License;

  public class SoftwareLicenseModel
  {
    public string ActivationKey { get; set; }
    public bool? AutomaticAssignment { get; set; }
    public string CostCenter { get; set; }
    public int CountAvailable { get; set; } = 0;
    public int CountTotal { get; set; } = 0;
    public int Id { get; set; } = 0;
    public string InventoryNumber { get; set; }

    /// <summary>
    /// True iff LicenseType is neither Floating nor UnlimitedVolume
    /// </summary>
    public bool ShouldCheckCount => LicenseTypeEnum != tblLicHist.LicenseType.Floating 
      && LicenseTypeEnum != tblLicHist.LicenseType.UnlimitedVolume;

    public string LicenseName { get; set; }
    /// <summary>
    /// User-facing string.
    /// Use <see cref="LicenseTypeEnum"/> when possible.
    /// </summary>
    public string LicenseType { get; set; }
    public tblLicHist.LicenseType LicenseTypeEnum { get; set; }
    public string Product { get; set; }
    public string Note { get; set; }
    public string Organization { get; set; }
    public int Quantity { get; set; }
    /// <summary>
    /// User-facing string.
    /// Use <see cref="QuantityUnitEnum"/> when possible.
    /// </summary>
    public string QuantityUnit { get; set; }
    public tblLicHist.LicenseKind QuantityUnitEnum { get; set; }
    public DateTime? UpgradeTo { get; set; }
    public bool Valid { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }

    public CustomColumns CustomColumns()
    {
      // Uses the current Id, which is 0 until it is set.
      return new CustomColumns(Id, "LicHistCust");
    }

    public SoftwareLicenseModel GetById(int id, ISoftwareLicenseService licenseService, bool loadDetails = false)
    {
      var license = License.GetById(id);
      var model = SoftwareLicenseMapper.ToSoftwareLicenseModel(license);

      // Without loadDetails, CountAvailable and Quantity keep whatever values the mapper gave
      // them.
      if (loadDetails)
      {
        // The model's Id comes from the mapped licence, so the service looks up the same licence
        // again.
        model.CountAvailable = licenseService.GetAvailableCount(model);
        // A licence whose LicenseCount is null gets a Quantity of 0.
        model.Quantity = licenseService.GetById(model.Id).LicenseCount.GetValueOrDefault();
      }

      // Keeps an organization that is already loaded; only null becomes the localized Unassigned
      // text.
      model.Organization = model.Organization ?? Localization.Unassigned;
      return model;
    }

    internal static string GetLicenseModeName(tblLicHist.LicenseKind quantityKind)
    {
      switch (quantityKind)
      {
        case tblLicHist.LicenseKind.PerDevice: return Localization.PerDevice;
        case tblLicHist.LicenseKind.PerUser: return Localization.PerUser;
        case tblLicHist.LicenseKind.PerConnection: return Localization.PerConnection;
        case tblLicHist.LicenseKind.PerProcessor: return Localization.PerProcessor;
        case tblLicHist.LicenseKind.PerPhysicalCore: return Localization.PerCore;
        // Any kind not listed above yields null, so callers must handle a missing label.
        default: return null;
      }
    }
    internal static string GetLicenseTypeName(int typeId)
    {
      // The int is cast without a range check, so an id outside the enum, such as 99, falls
      // through to the default and returns null.
      switch ((tblLicHist.LicenseType)typeId)
      {
        case tblLicHist.LicenseType.Normal: return Localization.Normal;
        case tblLicHist.LicenseType.UnlimitedVolume: return Localization.UnlimitedVolumeLicense;
        case tblLicHist.LicenseType.Floating: return Localization.Floating;
        case tblLicHist.LicenseType.OEM: return Localization.OEM;
        default: return null;
      }
    }
  }
}
