/*
 * Edit form for a software product. It is filled from the stored product through `ProductMapper`
 * in `LoadData` and turned back into a `tblProduct` by `ToDbModel`. Custom columns use the
 * "ProductCust" set, keyed by product id when one exists and in new-item form otherwise. The audit
 * and licensing dropdowns are built from the current `Audit`, `Licensing` and `Certified` values
 * on each read.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.AM;

public class ProductEditViewModel
{
    public ProductEditViewModel()
    {
        // `Id` is still null here, so this takes the new-product custom columns. `LoadData`
        // reassigns them on the mapped model.
        this.CustomCols = this.CustomColumns;
    }

    public bool IsPopup { get; set; }

    public bool Certified { get; set; }

    public int? Id { get; set; }

    public int? PublisherId { get; set; }

    public string Name { get; set; }

    public string Version { get; set; }

    public string Edition { get; set; }

    public string Platform { get; set; }

    public bool AddToSoftwareLibrary { get; set; } // must be bool instead bool? because of form request parsing

    public bool WasAddedToStandard { get; set; }

    public int Audit { get; set; }

    public double? PricePerUnit { get; set; }

    public string AlterantiveSoftware { get; set; }

    public int Licensing { get; set; }

    public int? Language { get; set; }

    public CustomColumns CustomCols { get; set; }

    /// <summary>
    /// Each read creates a new `CustomColumns` instance.
    /// </summary>
    public CustomColumns CustomColumns => this.Id.HasValue ? new CustomColumns(this.Id.Value, "ProductCust") : new CustomColumns(true, "ProductCust");

    public string Description { get; set; }

    public bool OperatingSystem { get; set; }

    /// <summary>
    /// Options appear in the order Yes (1), "notify by email" (3) and No (2). Option 3 exists only
    /// when software asset management is activated, so an `Audit` of 3 then leaves nothing
    /// selected.
    /// </summary>
    public IEnumerable<SelectListItem> GetAuditList
    {
        get
        {
            var audits = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Selected = this.Audit == 1,
                    Text = Localization.Yes,
                    Value = 1.ToString()
                }
            };
            if (ActivationHelper.IsSoftwareAssetManagementActivated)
            {
                audits.Add(new SelectListItem()
                {
                    Selected = this.Audit == 3,
                    Text = Localization.NotifyByEmail,
                    Value = 3.ToString()
                });
            }
            audits.Add(new SelectListItem()
            {
                Selected = this.Audit == 2,
                Text = Localization.No,
                Value = 2.ToString()
            });
            return audits;
        }
    }

    /// <summary>
    /// Builds the four licensing options from 1 to 4 and marks the one equal to `Licensing`.
    /// </summary>
    public IEnumerable<SelectListItem> GetLicensingList
    {
        get
        {
            var licensings = new SelectListItem[]
            {
                new()
                {
                    Selected = this.Licensing == 1,
                    Text = Localization.Commercial,
                    Value = 1.ToString()
                },
                new()
                {
                    Selected = this.Licensing == 2,
                    Text = Localization.Freeware,
                    Value = 2.ToString()
                },
                new()
                {
                    Selected = this.Licensing == 3,
                    Text = Localization.SharewareTrial,
                    Value = 3.ToString()
                },
                new()
                {
                    Selected = this.Licensing == 4,
                    Text = Localization.Unspecified,
                    Value = 4.ToString()
                }
            }.ToList();
            // A certified product offers only its current option. If `Licensing` is outside 1 to
            // 4, `FirstOrDefault` yields null and the list holds that single null entry.
            if (!this.Certified)
            {
                return licensings;
            }
            return new List<SelectListItem>()
            {
                licensings.FirstOrDefault(x => x.Selected)
            };
        }
    }

    internal tblProduct ToDbModel()
    {
        // For an existing product the stored record is read again here to check its category; a
        // new product keeps whatever the mapper produced.
        var product = ProductMapper.ToTblProduct(this);
        // The form holds only the operating-system box: a stored category other than operating
        // system stays while the box is left unticked.
        if (!this.OperatingSystem && this.Id.HasValue && Product.GetById(this.Id.Value)?.lintProductCategoryId is int categoryId && categoryId != 1)
        {
            product.lintProductCategoryId = categoryId;
        }
        return product;
    }

    /// <summary>
    /// Sets `Id` on this instance but returns a separate model built by the mapper, so callers must
    /// use the returned object.
    /// </summary>
    public ProductEditViewModel LoadData(int id)
    {
        this.Id = id;
        var product = Product.GetById(id);
        var model = ProductMapper.ToProductEditViewModel(product);
        model.CustomCols = model.CustomColumns;
        // Keeps the loaded `AddToSoftwareLibrary` value next to the editable one.
        model.WasAddedToStandard = model.AddToSoftwareLibrary;
        return model;
    }
}
