/*
 * Serves purchase order form lookups by forwarding every call unchanged to a
 * PurchaseOrderRepository. These cover product, category and vendor suggestions by sample text,
 * product and vendor details, sites, cost centers and settings. The repository is created in the
 * field initializer, so each service instance has its own and no dependency injection is involved.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.WebApp.Models.SD.Ticket;
using System.Linq.Expressions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Service.SD
{
    public class PurchaseOrderService : IPurchaseOrderService
    {
        /// <summary>
        /// The field is public and not readonly, so callers can replace the repository after
        /// construction.
        /// </summary>
        public IPurchaseOrderRepository purchaseOrderRepository = new PurchaseOrderRepository();

        /// <summary>
        /// Product and category suggestions are narrowed by parentId, while vendor suggestions use
        /// the sample text only.
        /// </summary>
        public IEnumerable<object> SuggestProduct(string sample, int parentId)
        {
            return purchaseOrderRepository.SuggestProduct(sample, parentId);
        }

        public IEnumerable<object> SuggestCategory(string sample, int parentId)
        {
            return purchaseOrderRepository.SuggestCategory(sample, parentId);
        }

        public IEnumerable<object> SuggestVendor(string sample)
        {
            return purchaseOrderRepository.SuggestVendor(sample);
        }

        public PurchaseOrderProductViewModel GetProductData(int productId)
        {
            return purchaseOrderRepository.GetProductData(productId);
        }

        public PurchaseOrderVendorViewModel GetVendorData(int vendorId)
        {
            return purchaseOrderRepository.GetVendorData(vendorId);
        }

        public IEnumerable<PurchaseOrderSiteViewModel> GetSitesData()
        {
            return purchaseOrderRepository.GetSitesData();
        }

        public IEnumerable<object> GetCostCenters()
        {
            return purchaseOrderRepository.GetCostCenters();
        }

        public IEnumerable<PurchaseOrderSettingsModel> CheckSettings()
        {
            return purchaseOrderRepository.CheckSettings();
        }
    }
}
