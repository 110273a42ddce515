/*
 * Prefills the status dialog for one or several products and supplies the six status options. The
 * constructor chooses between a direct product lookup and a multi-product status query. From the
 * result it sets `Status`, the retirement date, the approved version and the dialog title. The
 * retirement date is always created with time zone conversion turned off.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.AM;

public class ProductStatusModel
{
    public List<int> ProductIds { get; set; }

    public string ProductIdsString { get; set; }

    public ProductStatusModel()
    {
    }

    public ProductStatusModel(List<int> productIds)
    {
        // For example, ids [4, 7] give "4,7".
        this.ProductIdsString = string.Join(",", productIds);
        // A single product is read directly. A missing `ProductRejectedFrom` falls back to today's
        // UTC date.
        if (productIds.Count == 1)
        {
            var product = Product.GetById(productIds[0]);
            this.Status = product.ProductStateId;
            this.WillBeRetired = new CustomDateTimeModel(product.ProductRejectedFrom ?? DateTime.UtcNow.Date, true, true)
            {
                NoTimezoneConversion = true
            };
            this.ApprovedVersion = product.SupportedVersion;
            this.Name = Localization.SoftwareProductStatus + " - " + product.FullName;
        }
        else
        {
            // Only when the service returns exactly one entry are its status, date and version
            // used. Otherwise `Status` stays 0, so no option is selected, and the date defaults to
            // today in UTC.
            var productService = new ProductService();
            var productsStatus = productService.GetStatusMultiple(productIds);
            if (productsStatus.Count == 1)
            {
                this.Status = productsStatus[0].Status;
                this.WillBeRetired = new CustomDateTimeModel(productsStatus[0].WillBeRetiredDate, true, true)
                {
                    NoTimezoneConversion = true
                };
                this.ApprovedVersion = productsStatus[0].ApprovedVersion;
            }
            else
            {
                this.WillBeRetired = new CustomDateTimeModel(DateTime.UtcNow.Date, true, true)
                {
                    NoTimezoneConversion = true
                };
            }
            // For example, three ids give the title followed by "(3)".
            this.Name = $"{Localization.SoftwareProductStatus} ({productIds.Count()})";
        }
    }

    public int Status { get; set; }

    /// <summary>
    /// Rebuilt on each read, with the option whose number equals `Status` marked selected.
    /// </summary>
    public IEnumerable<SelectListItem> GetStatusItems => new List<SelectListItem>()
    {
        new()
        {
            Selected = this.Status == 1,
            Text = Localization.Unclassified,
            Value = 1.ToString()
        },
        new()
        {
            Selected = this.Status == 2,
            Text = Localization.Approving,
            Value = 2.ToString()
        },
        new()
        {
            Selected = this.Status == 3,
            Text = Localization.Approved,
            Value = 3.ToString()
        },
        new()
        {
            Selected = this.Status == 4,
            Text = Localization.ApprovedRetirementPlanned,
            Value = 4.ToString()
        },
        new()
        {
            Selected = this.Status == 5,
            Text = Localization.Retired,
            Value = 5.ToString()
        },
        new()
        {
            Selected = this.Status == 6,
            Text = Localization.Rejected,
            Value = 6.ToString()
        },
    };

    public CustomDateTimeModel WillBeRetired { get; set; }

    /// <summary>
    /// Not set by either constructor.
    /// </summary>
    public DateTime WillBeRetiredDate { get; set; }

    public string ApprovedVersion { get; set; }

    public string Name { get; set; }
}
