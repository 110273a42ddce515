/*
 * Declares synchronous purchase-order lookups: text suggestions for products, categories and
 * vendors, detail view models for one product or vendor, sites, cost centers and settings. The
 * suggestions and cost centers return untyped objects.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.ViewModels.SD.Ticket;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IPurchaseOrderRepository
{
	IEnumerable<object> SuggestProduct(string sample, int parentId);
	IEnumerable<object> SuggestCategory(string sample, int parentId);
	IEnumerable<object> SuggestVendor(string sample);

	PurchaseOrderProductViewModel GetProductData(int productId);
	PurchaseOrderVendorViewModel GetVendorData(int vendorId);

	IEnumerable<PurchaseOrderSiteViewModel> GetSitesData();
	IEnumerable<object> GetCostCenters();
	IEnumerable<PurchaseOrderSettingsModel> CheckSettings();
}
