using System.Diagnostics.CodeAnalysis;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Riok.Mapperly.Abstractions;

#nullable enable
namespace Mimerex.WebApp.Mappers.SD
{
    [Mapper(
            AllowNullPropertyAssignment = false,
            IgnoreObsoleteMembersStrategy = IgnoreObsoleteMembersStrategy.Both,
            UseDeepCloning = false,
            EnumMappingStrategy = EnumMappingStrategy.ByName,
            EnumMappingIgnoreCase = false
        )]
    internal static partial class PurchaseOrderMapper
    {
        // ////////////
        // (PurchaseOrderJsonModel → PurchaseOrderViewModel)
        // ////////////
        [MapProperty(nameof(PurchaseOrderJsonModel.vendorId), nameof(PurchaseOrderViewModel.VendorId))]
        [MapProperty(nameof(PurchaseOrderJsonModel.shippingSite), nameof(PurchaseOrderViewModel.ShippingSite))]
        [MapProperty(nameof(PurchaseOrderJsonModel.billingSite), nameof(PurchaseOrderViewModel.BillingSite))]
        [MapProperty(nameof(PurchaseOrderJsonModel.shippingCost), nameof(PurchaseOrderViewModel.ShippingCost))]
        [MapProperty(nameof(PurchaseOrderJsonModel.salesTax), nameof(PurchaseOrderViewModel.SalesTax))]
        [MapProperty(nameof(PurchaseOrderJsonModel.totalCostVendor), nameof(PurchaseOrderViewModel.TotalCostVendor))]
        [MapProperty(nameof(PurchaseOrderJsonModel.totalCostSite), nameof(PurchaseOrderViewModel.TotalCostSite))]
        [MapProperty(nameof(PurchaseOrderJsonModel.costCenter), nameof(PurchaseOrderViewModel.CostCenterId))]
        [MapProperty(nameof(PurchaseOrderJsonModel.created), nameof(PurchaseOrderViewModel.Created))]
        [MapProperty(nameof(PurchaseOrderJsonModel.createdBy), nameof(PurchaseOrderViewModel.CreatedById))]
        public static partial PurchaseOrderViewModel? ToPurchaseOrderViewModel(this PurchaseOrderJsonModel? source);


        // ////////////
        // (PurchaseOrderViewModel → PurchaseOrderJsonModel)
        // ////////////
        [MapProperty(nameof(PurchaseOrderViewModel.VendorId), nameof(PurchaseOrderJsonModel.vendorId))]
        [MapProperty(nameof(PurchaseOrderViewModel.ShippingSite), nameof(PurchaseOrderJsonModel.shippingSite))]
        [MapProperty(nameof(PurchaseOrderViewModel.BillingSite), nameof(PurchaseOrderJsonModel.billingSite))]
        [MapProperty(nameof(PurchaseOrderViewModel.ShippingCost), nameof(PurchaseOrderJsonModel.shippingCost))]
        [MapProperty(nameof(PurchaseOrderViewModel.SalesTax), nameof(PurchaseOrderJsonModel.salesTax))]
        [MapProperty(nameof(PurchaseOrderViewModel.TotalCostVendor), nameof(PurchaseOrderJsonModel.totalCostVendor))]
        [MapProperty(nameof(PurchaseOrderViewModel.TotalCostSite), nameof(PurchaseOrderJsonModel.totalCostSite))]
        [MapProperty(nameof(PurchaseOrderViewModel.CostCenterId), nameof(PurchaseOrderJsonModel.costCenter))]
        [MapProperty(nameof(PurchaseOrderViewModel.Created), nameof(PurchaseOrderJsonModel.created))]
        [MapProperty(nameof(PurchaseOrderViewModel.CreatedById), nameof(PurchaseOrderJsonModel.createdBy))]
        public static partial PurchaseOrderJsonModel? ToPurchaseOrderJsonModel(this PurchaseOrderViewModel? source);
    }
}
