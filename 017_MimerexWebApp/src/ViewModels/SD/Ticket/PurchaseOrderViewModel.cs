/*
 * Holds the form state of a purchase order raised from a ticket: sites, vendor, product, cost
 * figures, exchange rate, products as JSON, and lists for dropdowns. Converting to and from the
 * stored JSON model is handed to PurchaseOrderMapper in both directions.
 */
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models.SD.Ticket;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.SD.Ticket
{
    public class PurchaseOrderViewModel
    {
        public int TicketId { get; set; }
        public string TicketName { get; set; }
        public string Requester { get; set; }
        public int CostCenterId { get; set; }
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public int VendorId { get; set; }
        public double TotalCostVendor { get; set; }
        public double TotalCostSite { get; set; }
        public int ShippingSite { get; set; }
        public int BillingSite { get; set; }
        public double ShippingCost { get; set; }
        public double SalesTax { get; set; }
        public double SalesTaxCost { get; set; }
        public double SubTotal { get; set; }
        public double ExchangeRate { get; set; }
        /// <summary>
        /// The product lines travel as a single serialized JSON string, not as a typed list.
        /// </summary>
        public string ProductsJson { get; set; }
        public string MainSiteName { get; set; }
        public string MainSiteAddress { get; set; }
        public string MainSiteCurrency { get; set; }
        public string Locale { get; set; }
        public int? MainSiteLogoId { get; set; }
        public DateTime? RequiredBy { get; set; }
        public DateTime? Created { get; set; }
        public string CreatedBy { get; set; }
        public int CreatedById { get; set; }
        public bool IsPopup { get; set; }
        public bool NewPurchaseOrder { get; set; }
        public string ExchangeRateApiKey { get; set; }
        public bool SettingsComplete { get; set; }

        public IEnumerable<PurchaseOrderSiteViewModel> SitesList { get; set; }
        public IEnumerable<SelectListItem> CostCenterList { get; set; }

        /// <summary>
        /// Neither reads nor changes this instance; it returns a new view model that the mapper
        /// builds from jsonModel, so the caller must use the return value.
        /// </summary>
        public PurchaseOrderViewModel ToViewModel(PurchaseOrderJsonModel jsonModel)
        {

            return PurchaseOrderMapper.ToPurchaseOrderViewModel(jsonModel);
        }

        public PurchaseOrderJsonModel ToJsonModel()
        {
            // Passes this whole instance to the mapper, so the result reflects the property values
            // at the time of the call.
            return PurchaseOrderMapper.ToPurchaseOrderJsonModel(this);
        }
    }
}
