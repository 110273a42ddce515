/*
 * Declares lookups behind a purchase order form: suggestions from a typed text sample, detail
 * loads by product or vendor id, and lists of sites, cost centers and settings.
 */
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Interfaces;

public interface IPurchaseOrderService
{
    /// <summary>
    /// Suggestions come back as untyped objects; products and categories are narrowed by a parent
    /// id, while vendors take only the sample.
    /// </summary>
    IEnumerable<object> SuggestProduct(string sample, int parentId);
    IEnumerable<object> SuggestCategory(string sample, int parentId);
    IEnumerable<object> SuggestVendor(string sample);
    PurchaseOrderProductViewModel GetProductData(int productId);
    PurchaseOrderVendorViewModel GetVendorData(int vendorId);
    IEnumerable<PurchaseOrderSiteViewModel> GetSitesData();
    IEnumerable<object> GetCostCenters();
    IEnumerable<PurchaseOrderSettingsModel> CheckSettings();
}
